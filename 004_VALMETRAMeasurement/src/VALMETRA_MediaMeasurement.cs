using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using System.Collections.Generic;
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
    /// <summary>
    /// The media state as the public monitor callback sees it.
    /// </summary>
    public sealed class VALMETRA_MediaState
    {
        internal VALMETRA_MediaState()
        {
        }
    }

    /// <summary>
    /// Media measurement: the tracker that media hits go to, the open media by name, and whether
    /// playing media is monitored every second rather than every five.
    /// </summary>
    internal sealed class VALMETRA_MediaMeasurement
    {
        public AnalyticsTracker _measurement;
        public Dictionary<string, MediaStateImpl> list = new Dictionary<string, MediaStateImpl>();
        public bool trackWhilePlaying;
    }

    internal sealed partial class MediaStateImpl
    {
        public bool eventFirstTime;
        public int segmentNum;
        public string segment;
        public double segmentLength;
        public bool complete;
        public object player;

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
