/*
 * Gives callers one shared entry point whose properties and methods hold no state of their own.
 * Each forwards straight to the AnalyticsTracker singleton, except session start and stop, which
 * go to VALMETRA_Churn. ConfigureMeasurement should run before tracking, because each hit reads
 * the report suites and server it stores.
 */
using System;
using System.Collections.Generic;

namespace VALMETRA.Measurement
{
    /// <summary>
    /// The measurement library's public face: configuration, sessions, app states and props, all
    /// handed to the AnalyticsTracker engine.
    /// </summary>
    public sealed class VALMETRA_Measurement
    {
        /// <summary>
        /// Created eagerly, and the private constructor makes this the only instance callers can
        /// reach.
        /// </summary>
        private static readonly VALMETRA_Measurement _instance = new VALMETRA_Measurement();

        private VALMETRA_Measurement()
        {
        }

        public static VALMETRA_Measurement Instance
        {
            get { return _instance; }
        }

        public bool offlineTrackingEnabled
        {
            get { return AnalyticsTracker.Instance.offlineTrackingEnabled; }
            set { AnalyticsTracker.Instance.offlineTrackingEnabled = value; }
        }

        public bool ssl
        {
            get { return AnalyticsTracker.Instance.ssl; }
            set { AnalyticsTracker.Instance.ssl = value; }
        }

        public bool debugLogging
        {
            get { return AnalyticsTracker.Instance.debugLogging; }
            set { AnalyticsTracker.Instance.debugLogging = value; }
        }

        /// <summary>
        /// Values are stored without checks and take effect on the next hit. Hits already queued
        /// keep the URL they were built with.
        /// </summary>
        public void ConfigureMeasurement(string reportSuiteIDs, string trackingServer)
        {
            AnalyticsTracker.Instance.reportSuiteIDs = reportSuiteIDs;
            AnalyticsTracker.Instance.trackingServer = trackingServer;
        }

        public void StartSession()
        {
            VALMETRA_Churn.Instance.StartSession();
        }

        public void StopSession()
        {
            VALMETRA_Churn.Instance.StopSession();
        }

        /// <summary>
        /// Passes null context data, which the tracker skips, so this hit carries only the device
        /// context.
        /// </summary>
        public void TrackAppState(string appState)
        {
            AnalyticsTracker.Instance.TrackAppState(appState, null);
        }

        public void TrackAppState(string appState, IDictionary<string, object> contextData)
        {
            AnalyticsTracker.Instance.TrackAppState(appState, contextData);
        }

        /// <summary>
        /// Props 1 to 75 are sent with every later hit; an empty value stops sending it.
        /// </summary>
        public void SetProp(int propNum, string value)
        {
            AnalyticsTracker.Instance.SetProp(propNum, value);
        }
    }
}
