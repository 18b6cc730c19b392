// Stand-in for the Windows Runtime host: dialogs, toasts and tiles print their text to standard
// output; the view is never snapped; DispatcherTimer ticks on the thread that started it when that
// thread has a dispatcher (a SynchronizationContext), else on the thread pool.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.UI.Popups
{
    public interface IUICommand
    {
        string Label { get; }
    }

    public sealed class MessageDialog
    {
        public MessageDialog(string content) : this(content, "") { }
        public MessageDialog(string content, string title) { Content = content; Title = title; }

        public string Content { get; set; }
        public string Title { get; set; }

        public IAsyncOperation<IUICommand> ShowAsync()
        {
            Console.WriteLine("dialog: " + (string.IsNullOrEmpty(Title) ? "" : Title + ": ") + Content);
            // Completes at once with a null command and never waits, whereas the platform dialog
            // waits for the user and gives back the command chosen (a default Close command when
            // none were added).
            return Task.FromResult<IUICommand>(null).AsAsyncOperation();
        }
    }
}

namespace Windows.UI.ViewManagement
{
    public enum ApplicationViewState { FullScreenLandscape, Filled, Snapped, FullScreenPortrait }

    public sealed class ApplicationView
    {
        public static ApplicationViewState Value { get { return ApplicationViewState.FullScreenLandscape; } }
        public static bool TryUnsnap() { return true; }
    }
}

namespace Windows.UI.Core
{
    /// <summary>The stand-in has no core windows; the XAML Window stands for the app's one window.</summary>
    public sealed class CoreWindow
    {
        public static CoreWindow GetForCurrentThread() { return null; }
        public Rect Bounds { get; private set; }
    }
}

namespace Windows.UI.Xaml
{
    public sealed partial class Window
    {
        /// <summary>Null until the app's start creates its window.</summary>
        public static Window Current { get; internal set; }
        /// <summary>
        /// Always 1366 by 768 here; the platform reports the window's current size.
        /// </summary>
        public Rect Bounds { get; } = new Rect(0, 0, 1366, 768);
    }

    public sealed class DispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }
        public event EventHandler<object> Tick;

        public void Start()
        {
            SynchronizationContext dispatcher = SynchronizationContext.Current;
            timer?.Dispose();
            timer = new Timer(_ =>
            {
                if (dispatcher != null) dispatcher.Post(__ => Tick?.Invoke(this, null), null);
                else Tick?.Invoke(this, null);
            }, null, Interval, Interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

namespace Windows.UI.Notifications
{
    public enum ToastTemplateType { ToastImageAndText01, ToastImageAndText02, ToastImageAndText03, ToastImageAndText04, ToastText01, ToastText02, ToastText03, ToastText04 }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content) { Content = content; }
        public XmlDocument Content { get; private set; }
    }

    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
            Console.WriteLine("toast: " + string.Join(" | ", notification.Content.GetElementsByTagName("text").Select(t => t.InnerText)));
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier() { return new ToastNotifier(); }

        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            string name = type.ToString();
            int texts = name.EndsWith("01") ? 1 : name.EndsWith("04") ? 3 : 2;
            string xml = "<toast><visual><binding template='" + name + "'>"
                + (name.StartsWith("ToastImage") ? "<image id='1' src=''/>" : "")
                + string.Concat(Enumerable.Range(1, texts).Select(i => "<text id='" + i + "'></text>"))
                + "</binding></visual></toast>";
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }
    }

    public sealed class TileNotification
    {
        public TileNotification(XmlDocument content) { Content = content; }
        public XmlDocument Content { get; private set; }
    }

    public sealed class TileUpdater
    {
        /// <summary>
        /// Clear and EnableNotificationQueue do nothing here, and Update only prints the first
        /// image's src; on the platform they clear, queue and update the live tile.
        /// </summary>
        public void Clear() { }
        public void EnableNotificationQueue(bool enable) { }

        public void Update(TileNotification notification)
        {
            Console.WriteLine("tile: " + ((XmlElement)notification.Content.GetElementsByTagName("image")[0]).GetAttribute("src"));
        }
    }

    public static class TileUpdateManager
    {
        public static TileUpdater CreateTileUpdaterForApplication() { return new TileUpdater(); }
    }
}
