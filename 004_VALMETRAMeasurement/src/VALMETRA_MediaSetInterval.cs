/*
 * Runs periodic callbacks for media player monitors on thread-pool timers. setInterval registers a
 * timer in shared static slot lists and returns a 1-based slot number, which clearInterval takes
 * to cancel the timer and free the slot for reuse. A monitor joins a static list in start and runs
 * update at once. Update then schedules itself every 1 or 5 seconds, and calls stop once its
 * measurement, node or list entry is gone.
 */
using System;
using System.Collections.Generic;

namespace VALMETRA.Measurement
{
    class VALMETRA_MediaSetInterval
    {
        // 0 is not supported in our implementation - everything has to start at 1
        static List<object> intervalList = new List<object>();
            
        /// <summary>
        /// Holds each timer's handler at the same index as its timer in intervalList.
        /// </summary>
        static List<object> intervalHandlerList = new List<object>();

        public static int setInterval(Windows.System.Threading.TimerElapsedHandler handler, int intervalTime) {
            // Create a periodic timer that calls the handler every interval
            Windows.System.Threading.ThreadPoolTimer t = Windows.System.Threading.ThreadPoolTimer.CreatePeriodicTimer(handler, TimeSpan.FromMilliseconds(intervalTime));

            // Look for an empty space to place the interval; the lists are shared by every
            // monitor's timer callbacks, so they are changed under a lock.
            lock (intervalList)
            {
                // Reuses the first freed slot before growing: with slots [t1, null, t3] the new
                // timer goes to index 1 and the method returns 2.
                int i = 0;
                for(i = 0; i < intervalList.Count; i++)
                {
                    if (intervalList [i] == null)
                    {
                        intervalList [i] = t;
                        intervalHandlerList [i] = handler;
                        return i + 1;
                    }
                }
                // if an empty space wasn't found, create a new one
                intervalList.Add(t);
                intervalHandlerList.Add(handler);

                // Here i equals the old Count, so appending to two filled slots returns 3.
                return i + 1;
            }
        }
            
        public static void clearInterval(int intervalNum)
        {
            // Converts the 1-based number back to an index; 0, or a number past the end of the
            // list, makes the indexer throw ArgumentOutOfRangeException.
            intervalNum -= 1;
            lock (intervalList)
            {
                if (intervalList [intervalNum] != null) {
                    Windows.System.Threading.ThreadPoolTimer timer = (Windows.System.Threading.ThreadPoolTimer)intervalList [intervalNum];
                    intervalHandlerList [intervalNum] = null;
                    intervalList [intervalNum] = null;

                    timer.Cancel();
                }
            }
        }
    }

    class VALMETRA_MediaPlayerMonitor : VALMETRA_MediaSetInterval
    {
        static List<object> monitorList;
        static readonly object monitorListLock = new object();

        public VALMETRA_MediaMeasurement Measurement;
        public object node;
        internal VALMETRA_MediaPlayerMonitorHandler monitor;
        private int interval;

        public VALMETRA_MediaPlayerMonitor ()
        {
            Measurement = null;
            node = null;
            monitor = null;
            interval = 0;
        }

        public void start(){

            lock (monitorListLock)
            {
                if ( monitorList == null ){
                    monitorList = new List<object>();
                }
                monitorList.Add(this);
            }

            // Do one upon adding to list so that it doesn't have to wait 5 seconds
            update ( null );
        }

        public void stop()
        {
            if (interval > 0) {
                clearInterval (interval);
            }
            lock (monitorListLock)
            {
                if (monitorList != null) {
                    monitorList.Remove (this);
                }
            }
        }

        private void update(Windows.System.Threading.ThreadPoolTimer t)
        {
            string name = null;
            try {
                if (node != null)
                {
                    // Only a string node gives a name for the lookup in Measurement.list; any
                    // other node skips that check.
                    name = node as string;
                } 
            } catch {
                name = null;
            }

            if ( Measurement == null ||
                Measurement._measurement == null ||
                node == null ||
                (name != null && !Measurement.list.ContainsKey(name)) )
            {
                stop();
                return;
            } else {
                monitor(this);
            }

            if (interval <= 0) {
                // The timer is created once, after the first update that passes the checks; later
                // calls come from the timer itself.
                interval = setInterval(this.update, (Measurement.trackWhilePlaying ? 1000 : 5000));
            }
        }
    }
}
