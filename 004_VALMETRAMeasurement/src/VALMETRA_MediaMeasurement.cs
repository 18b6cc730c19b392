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
    public delegate void VALMETRA_Measurement_Media_Monitor(VALMETRA_Measurement s, VALMETRA_MediaState media);

    internal interface IADMS_MediaMeasurement
    {
        /// <summary>
        /// Called with the tracker and the current media state when monitoring media playback.
        /// </summary>
        void VALMETRA_MediaMeasurementMonitor(AnalyticsTracker s, MediaStateImpl media);
    }
    internal sealed partial class MediaStateImpl
    {
        /// <summary>
        /// A new state starts with no player, no segment and the first-time and complete flags
        /// cleared.
        /// </summary>
        public MediaStateImpl()
        {
            eventFirstTime = false;
            segmentNum = 0;
            segment = "";
            segmentLength = 0;
            complete = false;
            player = null;
        }
    }
}
