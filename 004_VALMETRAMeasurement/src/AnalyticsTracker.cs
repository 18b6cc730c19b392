/*
 * Keeps one process-wide tracker that turns app-state and link calls into measurement hits. Props
 * set through SetProp live in a shared dictionary guarded by a lock. Each Track call copies them
 * under that lock and adds the hit's own variables, the visitor ID, character set and timestamp.
 * It then adds a context map of device details plus caller data and serializes the whole set into
 * the query string. Report suites, tracking server and ssl are read at every Track call, so they
 * must be set before the first hit. Finished requests go into the worker's queue, and the worker
 * also holds the offline settings.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace VALMETRA.Measurement
{
    /// <summary>
    /// Builds each hit from the persistent variables, the hit's own variables and context data, and
    /// queues it on the worker as a GET to {scheme}://{tracking server}/hit/{report suites}?{query}.
    /// </summary>
    internal sealed class AnalyticsTracker
    {
        /// <summary>
        /// Created once by the static initializer, and the private constructor stops any other
        /// instance from being made, so every caller shares this tracker and its single worker.
        /// </summary>
        private static readonly AnalyticsTracker _instance = new AnalyticsTracker();
        /// <summary>
        /// Guards _persistentVariables: SetProp writes it and Track copies it under this lock, so a
        /// copy and a write never overlap.
        /// </summary>
        private static readonly object _padlock = new object();

        private readonly VALMETRA_Worker _worker;
        /// <summary>
        /// Variables sent with each hit until they are changed; Track reads only a copy, so values
        /// given for one hit never alter this dictionary.
        /// </summary>
        private readonly IDictionary<string, object> _persistentVariables = new Dictionary<string, object>();
        private bool _debugLogging;

        /// <summary>
        /// Read on every hit, both to pick the server and as the URL path segment; null until
        /// something assigns it.
        /// </summary>
        public string reportSuiteIDs;
        public string trackingServer;
        public string appIdOverride;
        public bool ssl = VALMETRA_DefaultValues.VALMETRA_DefaultSSL;

        /// <summary>
        /// Applies the default offline hit limit and offline flag before any caller can change the
        /// flag through offlineTrackingEnabled.
        /// </summary>
        private AnalyticsTracker()
        {
            _worker = new VALMETRA_Worker();
            _worker.offlineLimit = VALMETRA_DefaultValues.VALMETRA_DefaultOfflineHitLimit;
            _worker.trackOffline = VALMETRA_DefaultValues.VALMETRA_DefaultOfflineTrackingEnabled;
        }

        public static AnalyticsTracker Instance
        {
            get { return _instance; }
        }

        public bool offlineTrackingEnabled
        {
            get { return _worker.trackOffline; }
            set { _worker.trackOffline = value; }
        }

        public bool debugLogging
        {
            get { return _debugLogging; }
            // Passes the same value on to the worker and to the shared defaults, so all three stay
            // in step.
            set
            {
                _debugLogging = value;
                _worker.debuggingEnabled = value;
                VALMETRA_DefaultValues.SetDebugTracking(value);
            }
        }

        public void SetProp(int propNum, string value)
        {
            // Prop numbers that fail the check are dropped with no error. The key joins the prop
            // prefix and the number, so prop 5 becomes the prefix followed by 5.
            if (VALMETRA_DefaultValues.IsPropValid(propNum))
            {
                lock (_padlock)
                {
                    VALMETRA_DefaultValues.SetParameter(_persistentVariables, value, string.Format("{0}{1}", VALMETRA_DefaultValues.VALMETRA_PrefixProp, propNum));
                }
            }
        }

        public void TrackAppState(string appState, IDictionary<string, object> contextData)
        {
            // A fresh dictionary for each hit, so the page name set here is not kept for later
            // hits.
            var variables = new Dictionary<string, object>();
            VALMETRA_DefaultValues.SetParameter(variables, appState, VALMETRA_DefaultValues.VALMETRA_PageName);
            Track(variables, contextData);
        }

        /// <summary>
        /// A link hit: the link type goes in pe, its URL and name in pev1 and pev2.
        /// </summary>
        public void TrackLink(string linkUrl, string linkType, string linkName, IDictionary<string, object> contextData, IDictionary<string, object> vars)
        {
            var variables = new Dictionary<string, object>();
            // The caller's variables go in first, and the three link values are set after them
            // under their own keys.
            VALMETRA_DefaultValues.CopyParametersToDictionary(variables, vars);
            VALMETRA_DefaultValues.SetParameter(variables, linkType, "linkType");
            VALMETRA_DefaultValues.SetParameter(variables, linkUrl, "linkURL");
            VALMETRA_DefaultValues.SetParameter(variables, linkName, "linkName");
            Track(variables, contextData);
        }

        private void Track(IDictionary<string, object> variables, IDictionary<string, object> contextData)
        {
            var parameters = new Dictionary<string, object>();
            lock (_padlock)
            {
                // The dictionary is copied under the lock, so SetProp can run while the rest of
                // the hit is built from this snapshot.
                VALMETRA_DefaultValues.CopyParametersToDictionary(parameters, _persistentVariables);
            }
            VALMETRA_DefaultValues.CopyParametersToDictionaryWithFilter(parameters, variables, true, false);
            // Visitor ID, character set and timestamp are added to each hit after the persistent
            // variables and the hit variables.
            VALMETRA_DefaultValues.SetParameter(parameters, VALMETRA_DefaultValues.GetDefaultVisitorID(), VALMETRA_DefaultValues.VALMETRA_VisitorID);
            VALMETRA_DefaultValues.SetParameter(parameters, VALMETRA_DefaultValues.GetDefaultCharSet(), VALMETRA_DefaultValues.VALMETRA_CharacterSet);
            VALMETRA_DefaultValues.SetParameter(parameters, DateTime.Now.TimeSince1970(), VALMETRA_DefaultValues.VALMETRA_Timestamp);

            // Device name, OS version, carrier and resolution go into each hit's context. Caller
            // entries follow with keys passed through CleanContextKey, and a null contextData adds
            // nothing.
            var context = new Dictionary<string, object>();
            context.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_CD_DeviceName, VALMETRA_DefaultValues.GetPlatform());
            context.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_CD_OSVersion, VALMETRA_DefaultValues.GetOperatingSystemString());
            context.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_CD_CarrierName, VALMETRA_DefaultValues.GetCarrierString());
            context.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_Resolution, VALMETRA_DefaultValues.GetResolution());
            if (contextData != null)
            {
                foreach (var item in contextData)
                {
                    context.SetObjectForKey(VALMETRA_DefaultValues.CleanContextKey(item.Key), item.Value);
                }
            }
            // The whole context map is stored as one value under the context-data key, and the
            // serializer receives it in that form.
            VALMETRA_DefaultValues.SetParameter(parameters, context, VALMETRA_DefaultValues.VALMETRA_ContextData);

            string url = string.Format("{0}://{1}/hit/{2}?{3}",
                ssl ? "https" : "http",
                VALMETRA_DefaultValues.GetTrackingServer(trackingServer, reportSuiteIDs, null, ssl),
                VALMETRA_DefaultValues.UrlEncode(reportSuiteIDs),
                VALMETRA_DefaultValues.SerializeToQueryString(parameters).TrimStart('&'));

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // TryAddWithoutValidation lets a User-Agent string that header parsing would reject
            // still be added instead of throwing.
            request.Headers.TryAddWithoutValidation("User-Agent", VALMETRA_DefaultValues.GetDefaultUserAgent());
            // The request is only queued here, and the worker does the sending.
            _worker.Queue(request);
        }
    }
}
