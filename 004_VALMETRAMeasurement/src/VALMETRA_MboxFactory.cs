using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using System.Runtime.InteropServices.WindowsRuntime;

namespace VALMETRA.Measurement
{
    /// <summary>
    /// Receives either server content or the mbox's default content.
    /// </summary>
    public delegate void MboxContentConsumerDelegate(string content);
    internal delegate void VALMETRA_MediaPlayerMonitorHandler(VALMETRA_MediaPlayerMonitor monitor);
    /// <summary>
    /// Interface form of MboxContentConsumerDelegate for callers that pass an object rather than a
    /// delegate.
    /// </summary>
    public interface IMboxContentConsumerDelegate
    {
        void Consume(string content);
    }
}
