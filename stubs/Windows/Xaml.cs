// Stand-in for the Windows Runtime host: the XAML element tree without drawing, layout, styles or
// animation. Elements keep their properties, children and names; events are raised by the input
// lines (Application.cs) or by the elements' own changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml
{
    public enum Visibility { Visible, Collapsed }

    public sealed class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public object DefaultValue { get; private set; }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, object defaultValue) { Name = name; DefaultValue = defaultValue; }
        internal string Name { get; private set; }
        internal object DefaultValue { get; private set; }

        /// <summary>
        /// Only the name and default value are kept: the property and owner types are dropped, the
        /// metadata carries no change callback, and SetValue stores any value without checking its
        /// type.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, typeMetadata?.DefaultValue);
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// Every object gives the one shared dispatcher, whatever thread created it, where the
        /// platform gives the dispatcher of the object's own thread.
        /// </summary>
        public CoreDispatcher Dispatcher { get { return CoreDispatcher.Main; } }

        public object GetValue(DependencyProperty dp) { return values.TryGetValue(dp, out object value) ? value : dp.DefaultValue; }
        public void SetValue(DependencyProperty dp, object value) { values[dp] = value; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
    public delegate void WindowSizeChangedEventHandler(object sender, WindowSizeChangedEventArgs e);
    public delegate void WindowActivatedEventHandler(object sender, WindowActivatedEventArgs e);

    public sealed class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public event TappedEventHandler Tapped;

        internal void RaiseTapped() { Tapped?.Invoke(this, new TappedRoutedEventArgs()); }

        /// <summary>The elements under this one, in the tree the page shows.</summary>
        internal virtual IEnumerable<DependencyObject> TreeChildren() { return Enumerable.Empty<DependencyObject>(); }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> Names = new Dictionary<string, object>();

        public string Name { get; set; }
        /// <summary>
        /// Width and Height start at 0 here; on the platform they start at NaN, meaning sized by
        /// layout.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public object DataContext { get; set; }
        public object Tag { get; set; }
        public DependencyObject Parent { get; internal set; }
        public event SizeChangedEventHandler SizeChanged;

        /// <summary>An element named in this element's XAML, or null.</summary>
        public object FindName(string name) { return Names.TryGetValue(name, out object element) ? element : null; }

        internal void RaiseSizeChanged() { SizeChanged?.Invoke(this, new SizeChangedEventArgs()); }
    }

    public sealed class ResourceDictionary : DependencyObject
    {
    }

    public sealed partial class Window
    {
        private UIElement content;

        public CoreDispatcher Dispatcher { get { return CoreDispatcher.Main; } }
        public event WindowSizeChangedEventHandler SizeChanged;
        public event WindowActivatedEventHandler Activated;

        public UIElement Content
        {
            get { return content; }
            set { content = value; }
        }

        public void Activate() { Activated?.Invoke(this, new WindowActivatedEventArgs(CoreWindowActivationState.CodeActivated)); }

        internal void RaiseSizeChanged() { SizeChanged?.Invoke(this, new WindowSizeChangedEventArgs()); }
    }
}

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority { Idle = -2, Low = -1, Normal = 0, High = 1 }
    public enum CoreWindowActivationState { CodeActivated, Deactivated, PointerActivated }
    public delegate void DispatchedHandler();

    /// <summary>The UI thread's dispatcher: work handed to it runs on that thread, in order.</summary>
    public sealed class CoreDispatcher
    {
        internal static readonly CoreDispatcher Main = new CoreDispatcher();
        internal global::System.Threading.SynchronizationContext Context;

        /// <summary>
        /// The priority is ignored, and while Context is null the callback runs at once on the
        /// calling thread instead of being queued to the UI thread.
        /// </summary>
        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            var done = new TaskCompletionSource<bool>();
            global::System.Threading.SendOrPostCallback run = _ =>
            {
                try { agileCallback(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            };
            if (Context == null) run(null); else Context.Post(run, null);
            return done.Task.AsAsyncAction();
        }
    }

    public sealed class WindowSizeChangedEventArgs : EventArgs
    {
    }

    public sealed class WindowActivatedEventArgs : EventArgs
    {
        internal WindowActivatedEventArgs(CoreWindowActivationState state) { WindowActivationState = state; }
        public CoreWindowActivationState WindowActivationState { get; private set; }
    }
}

namespace Windows.UI.Xaml.Input
{
    public sealed class TappedRoutedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);
}

namespace Windows.UI.Xaml.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh }

    public sealed class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, object parameter, Type sourcePageType, NavigationMode mode)
        {
            Content = content;
            Parameter = parameter;
            SourcePageType = sourcePageType;
            NavigationMode = mode;
        }

        public object Content { get; private set; }
        public object Parameter { get; private set; }
        public Type SourcePageType { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }
}

namespace Windows.UI.Xaml.Media
{
    public class ImageSource : DependencyObject
    {
    }

    public sealed class CompositeTransform : DependencyObject
    {
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
    }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    public enum BitmapCreateOptions { None, DelayCreation, IgnoreImageCache }

    public sealed class BitmapImage : Windows.UI.Xaml.Media.ImageSource
    {
        public BitmapCreateOptions CreateOptions { get; set; }
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        public override string ToString() { return UriSource?.ToString() ?? ""; }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ListViewSelectionMode { None, Single, Multiple, Extended }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
    public delegate void NotifyEventHandler(object sender, NotifyEventArgs e);

    public sealed class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public sealed class ItemClickEventArgs : RoutedEventArgs
    {
        internal ItemClickEventArgs(object clickedItem) { ClickedItem = clickedItem; }
        public object ClickedItem { get; private set; }
    }

    public sealed class NotifyEventArgs : EventArgs
    {
        internal NotifyEventArgs(string value) { Value = value; }
        public string Value { get; private set; }
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
        internal override IEnumerable<DependencyObject> TreeChildren() { return Content is DependencyObject child ? new[] { child } : base.TreeChildren(); }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
        internal override IEnumerable<DependencyObject> TreeChildren() { return Content != null ? new DependencyObject[] { Content } : base.TreeChildren(); }
    }

    public class Page : UserControl
    {
        public Frame Frame { get; internal set; }
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
    }

    /// <summary>Shows one page at a time and keeps the pages it came from, to go back to.</summary>
    public class Frame : ContentControl
    {
        private readonly Stack<Tuple<Type, object>> backStack = new Stack<Tuple<Type, object>>();
        private object parameter;

        public Type CurrentSourcePageType { get; private set; }
        public bool CanGoBack { get { return backStack.Count > 0; } }

        /// <summary>
        /// Always returns true; there is no forward stack and no OnNavigatingFrom step that could
        /// cancel, unlike the platform Frame.
        /// </summary>
        public bool Navigate(Type sourcePageType, object parameter)
        {
            if (CurrentSourcePageType != null)
                backStack.Push(Tuple.Create(CurrentSourcePageType, this.parameter));
            Show(sourcePageType, parameter, NavigationMode.New);
            return true;
        }

        public void GoBack()
        {
            Tuple<Type, object> previous = backStack.Pop();
            Show(previous.Item1, previous.Item2, NavigationMode.Back);
        }

        private void Show(Type sourcePageType, object parameter, NavigationMode mode)
        {
            var leaving = Content as Page;
            var page = (Page)Activator.CreateInstance(sourcePageType);
            page.Frame = this;
            leaving?.OnNavigatedFrom(new NavigationEventArgs(page, parameter, sourcePageType, mode));
            Content = page;
            CurrentSourcePageType = sourcePageType;
            this.parameter = parameter;
            page.OnNavigatedTo(new NavigationEventArgs(page, parameter, sourcePageType, mode));
        }
    }

    public class Panel : FrameworkElement
    {
        public IList<UIElement> Children { get; } = new List<UIElement>();
        internal override IEnumerable<DependencyObject> TreeChildren() { return Children.Cast<DependencyObject>().ToList(); }
    }

    public sealed class Grid : Panel
    {
    }

    public sealed class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public sealed class Canvas : Panel
    {
        public static DependencyProperty LeftProperty { get; } = DependencyProperty.Register("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static DependencyProperty TopProperty { get; } = DependencyProperty.Register("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
    }

    public sealed class RowDefinition : DependencyObject
    {
    }

    public sealed class ColumnDefinition : DependencyObject
    {
    }

    public sealed class TextBlock : FrameworkElement
    {
        /// <summary>
        /// Starts as null here; on the platform a TextBlock's Text starts as an empty string.
        /// </summary>
        public string Text { get; set; }
    }

    public sealed class TextBox : Control
    {
        /// <summary>
        /// Starts as null here; on the platform a TextBox's Text starts as an empty string.
        /// </summary>
        public string Text { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
    }

    public sealed class ToggleSwitch : Control
    {
        private bool isOn;
        public event RoutedEventHandler Toggled;

        public bool IsOn
        {
            get { return isOn; }
            set
            {
                if (isOn == value) return;
                isOn = value;
                Toggled?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    public sealed class ProgressRing : Control
    {
        public bool IsActive { get; set; }
    }

    public sealed class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public sealed class Image : FrameworkElement
    {
        public Windows.UI.Xaml.Media.ImageSource Source { get; set; }
    }

    public sealed class ComboBoxItem : ContentControl
    {
        public override string ToString() { return Content?.ToString() ?? ""; }
    }

    public class ItemsControl : Control
    {
        private object itemsSource;

        public IList<object> Items { get; } = new List<object>();

        /// <summary>Items come from the source when one is set; a grid view asks a list that loads
        /// more for its first items at once, and for more when scrolled to its end.</summary>
        public object ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                if (this is ListViewBase) LoadMoreItems();
            }
        }

        internal void LoadMoreItems()
        {
            // Asks for a fixed 90 items and ignores the returned operation; the platform sizes
            // each request to what the view can show.
            if (itemsSource is Windows.UI.Xaml.Data.ISupportIncrementalLoading loading && loading.HasMoreItems) loading.LoadMoreItemsAsync(90);
        }

        internal IList<object> Shown { get { return itemsSource is global::System.Collections.IEnumerable source ? source.Cast<object>().ToList() : Items; } }
    }

    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// SelectionChanged is raised on every set, even of the same index, and its arguments carry
        /// no added or removed items; the platform raises it only when the selection changes.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { OriginalSource = this });
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Shown.Count ? Shown[selectedIndex] : null; }
        }
    }

    public sealed class ComboBox : Selector
    {
        public bool IsDropDownOpen { get; set; }
    }

    public sealed class FlipView : Selector
    {
    }

    public class ListViewBase : Selector
    {
        public event ItemClickEventHandler ItemClick;
        public bool IsItemClickEnabled { get; set; }
        public ListViewSelectionMode SelectionMode { get; set; }

        internal void RaiseItemClick(object item) { ItemClick?.Invoke(this, new ItemClickEventArgs(item) { OriginalSource = this }); }
    }

    public sealed class GridView : ListViewBase
    {
    }

    /// <summary>A web view whose page runs no script here: what its script would send arrives by the input lines.</summary>
    public sealed class WebView : FrameworkElement
    {
        public event NotifyEventHandler ScriptNotify;
        public Uri Source { get; private set; }

        /// <summary>
        /// Only records the address; no page is loaded.
        /// </summary>
        public void Navigate(Uri source) { Source = source; }

        internal void RaiseScriptNotify(string value) { ScriptNotify?.Invoke(this, new NotifyEventArgs(value)); }
    }

    public class Slider : Windows.UI.Xaml.Controls.Primitives.RangeBase
    {
    }
}

namespace Windows.UI.Xaml.Controls.Primitives
{
    public class RangeBase : Control
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        /// <summary>
        /// Value is stored as given, while the platform keeps it between Minimum and Maximum.
        /// </summary>
        public double Value { get; set; }
    }

    /// <summary>Opens over the page; the open popups take input lines before the page.</summary>
    public sealed class Popup : FrameworkElement
    {
        internal static readonly List<Popup> Open = new List<Popup>();
        private UIElement child;
        private bool isOpen;

        public event EventHandler<object> Closed;
        public bool IsLightDismissEnabled { get; set; }

        public UIElement Child
        {
            get { return child; }
            set
            {
                child = value;
                if (child is FrameworkElement element) element.Parent = this;
            }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value) return;
                isOpen = value;
                if (isOpen) Open.Add(this);
                else
                {
                    Open.Remove(this);
                    Closed?.Invoke(this, null);
                }
            }
        }

        internal override IEnumerable<DependencyObject> TreeChildren() { return child != null ? new DependencyObject[] { child } : base.TreeChildren(); }
    }
}

namespace Windows.UI.Xaml.Data
{
    public struct LoadMoreItemsResult
    {
        public uint Count;
    }

    /// <summary>A list that brings more items when the view asks for them.</summary>
    public interface ISupportIncrementalLoading
    {
        bool HasMoreItems { get; }
        IAsyncOperation<LoadMoreItemsResult> LoadMoreItemsAsync(uint count);
    }
}
