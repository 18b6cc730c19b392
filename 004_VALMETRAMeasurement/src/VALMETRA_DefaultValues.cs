/*
 * Holds the short query-string keys, numeric limits and default settings for a measurement client,
 * plus helpers that build the request data. Facts about the app and device are computed on first
 * use and cached in static fields. The app manifest is parsed once, and the visitor ID is read
 * from or written to local app settings. Device make and model come from a background device query
 * that the user-agent and platform getters poll. Caller keys go through CleanParameterKey and the
 * valid-key lists before SetParameterWithFilter stores them, and SerializeToQueryString turns the
 * resulting dictionary into an '&'-joined string.
 */
using System;
using VALMETRA.Measurement;
using System.Collections.Generic;
using System.Text;
using Windows.Storage;

using System.Xml.Linq;
using System.Xml;

using System.Runtime.Serialization.Json;

using System.Diagnostics;
using System.Security;

using Windows.ApplicationModel;
using Windows.UI.Core;
using Windows.Devices.Enumeration.Pnp;
using System.Threading.Tasks;
using System.Threading;
using System.Globalization;

namespace VALMETRA.Measurement
{
    /// <summary>
    /// Static and never instantiated, so every caller in the process shares one set of caches and
    /// one device-lookup budget.
    /// </summary>
    static class VALMETRA_DefaultValues
    {

        /// <summary>
        /// These short strings are the keys actually written into the query string;
        /// ValmetraStringLookup maps readable caller names onto many of them, and ValidKeys and
        /// RequiredVarList collect them for filtering.
        /// </summary>
        public static readonly string VALMETRA_CharacterSet = "ce";
        public static readonly string VALMETRA_VisitorNamespace = "ns";        
        public static readonly string VALMETRA_CurrencyCode = "cc";
        public static readonly string VALMETRA_Channel = "ch";
        public static readonly string VALMETRA_Server = "server";
        public static readonly string VALMETRA_VisitorID = "vid";
        public static readonly string VALMETRA_PurchaseID = "purchaseID";
        public static readonly string VALMETRA_TransactionID = "xact";
        public static readonly string VALMETRA_PageName = "pageName";
        public static readonly string VALMETRA_PageURL = "g";
        public static readonly string VALMETRA_PageType = "pageType";
        public static readonly string VALMETRA_Referrer = "r";
        public static readonly string VALMETRA_Campaign = "v0";
        public static readonly string VALMETRA_Events = "events";
        public static readonly string VALMETRA_Products = "products";
        public static readonly string VALMETRA_PageEvent = "pe";
        public static readonly string VALMETRA_ColorDepth = "c";
        public static readonly string VALMETRA_DynamicVariablePrefix = "D";
        /// <summary>
        /// Two separate timestamp keys: ValidKeys accepts both "t" and "ts", but RequiredVarList
        /// and RequiredLightVarList name only "ts".
        /// </summary>
        public static readonly string VALMETRA_HitTimestamp = "t";
        public static readonly string VALMETRA_Timestamp = "ts";
        public static readonly string VALMETRA_State = "state";
        public static readonly string VALMETRA_Zip = "zip";
        
        /// <summary>
        /// These three are "c" on purpose and share the same wire key as VALMETRA_ColorDepth.
        /// Changing one changes how keys are matched for the others.
        /// </summary>
        public static readonly string VALMETRA_ContextData = "c";
        /// <summary>
        /// Prop keys are built as this prefix plus a number, so CleanParameterKey turns "prop5"
        /// into "c5" and ValidKeys holds c1 through c75.
        /// </summary>
        public static readonly string VALMETRA_PrefixProp = "c";
        /// <summary>
        /// Evar keys become "v" plus a number, for example "eVar12" cleans to "v12"; the campaign
        /// key "v0" sits outside the generated v1 to v75 range, so the two never collide.
        /// </summary>
        public static readonly string VALMETRA_PrefixEvar = "v";
        public static readonly string VALMETRA_PrefixList = "l";
        public static readonly string VALMETRA_PrefixHier = "h";
        /// <summary>
        /// Produces pev1 to pev3 in PevParameters and ValidKeys; the lookup also sends "linkurl" to
        /// "pev1" and "linkname" to "pev2".
        /// </summary>
        public static readonly string VALMETRA_PrefixPEV = "pev";
        /// <summary>
        /// CleanParameterKey maps the "event" prefix to itself, so "Event7" becomes "event7".
        /// ValidKeys contains no event keys, so with filtering on such a key is dropped.
        /// </summary>
        public static readonly string VALMETRA_PrefixEvent = "event";
        /// <summary>
        /// Light keys appear in ValidLightKeys and RequiredLightVarList, and the lookup maps
        /// "lightprofileid", "lightstoreforseconds" and "lightincrementby" onto them.
        /// </summary>
        public static readonly string VALMETRA_LightProfileID = "mtp";
        public static readonly string VALMETRA_LightStoreForSeconds = "mtss";
        public static readonly string VALMETRA_LightIncrementBy = "mti";

        /// <summary>
        /// The CD_ names and the app event and variable names below all begin with this "a."
        /// namespace.
        /// </summary>
        public static readonly string VALMETRA_cDataNamespace = "a";
        public static readonly string VALMETRA_CD_DeviceName = "a.DeviceName";
        public static readonly string VALMETRA_CD_NetworkConnection = "a.NetworkConnection";
        public static readonly string VALMETRA_CD_CarrierName = "a.CarrierName";
        public static readonly string VALMETRA_CD_OSVersion = "a.OSVersion";
        /// <summary>
        /// Of the "a." names, only this one is added to ValidKeys, so it is the only dotted key
        /// that passes the standard filter as written.
        /// </summary>
        public static readonly string VALMETRA_Resolution = "a.Resolution";
                
        public static readonly string VALMETRA_LightTrackVars = "lightTrackVars";
        public static readonly string VALMETRA_LinkTrackVars = "linkTrackVars";
        public static readonly string VALMETRA_LinkTrackEvents = "linkTrackEvents";

        /// <summary>
        /// Neither cookie key has a lookup entry or matches a prefix, so CleanParameterKey returns
        /// it unchanged, case included, and it then matches ValidLightKeys exactly; ValidKeys does
        /// not contain these two.
        /// </summary>
        public static readonly string VALMETRA_CookieDomainPeriods = "cookieDomainPeriods";
        public static readonly string VALMETRA_CookieLifetime = "cookieLifetime";
        /// <summary>
        /// "mtsd" is accepted by both valid-key lists, whereas "mtsr" appears only in ValidKeys and
        /// is rejected by the light filter.
        /// </summary>
        public static readonly string VALMETRA_DeleteLightProfiles = "mtsd";
        public static readonly string VALMETRA_RetrieveLightProfiles = "mtsr";

        /// <summary>
        /// Defaults exposed for configuration; nothing in this class reads them.
        /// </summary>
        public static readonly int VALMETRA_DefaultOfflineHitLimit = 1000;
        public static readonly bool VALMETRA_DefaultSSL = false;
        public static readonly bool VALMETRA_DefaultOfflineTrackingEnabled = false;
        public static readonly bool VALMETRA_DefaultTrackNavEvents = true;
        public static readonly bool VALMETRA_DefaultTrackAppEvents = true;
        
        /// <summary>
        /// Local-settings key under which GetDefaultVisitorID saves the generated ID; renaming it
        /// means existing installs no longer find their stored ID and each generates a new one.
        /// </summary>
        public static readonly string VALMETRA_UserDefaultsKey = "VALMETRA_AppMeasurement_StoredDefaults_VisitorID";
        public static readonly string VALMETRA_DefaultCharSet = "UTF-8";

        /// <summary>
        /// Bounds for the Is*Valid range checks. ValidKeys builds both c and v keys in a single
        /// loop bounded by VALMETRA_PropMax, so raising only VALMETRA_EvarMax lets IsEvarValid
        /// accept numbers whose v key the filter still rejects.
        /// </summary>
        public static readonly int VALMETRA_EvarMax = 75;
        public static readonly int VALMETRA_PropMax = 75;
        public static readonly int VALMETRA_HierMax = 5;
        public static readonly int VALMETRA_ListMax = 3;
        public static readonly int VALMETRA_PEVMax = 3;
        public static readonly int VALMETRA_EventsMax = 100;

        public static readonly string VALMETRA_AdobeAppDataKeyInstallDate = "OMCK1";
        public static readonly string VALMETRA_AdobeAppDataKeyLastVersionUsed = "OMCK2";
        public static readonly string VALMETRA_AdobeAppDataKeyUpgradeDate = "OMCK3";
        public static readonly string VALMETRA_AdobeAppDataKeyLaunchesAfterUpgrade = "OMCK4";
        public static readonly string VALMETRA_AdobeAppDataKeyLastUsedDate = "OMCK5";
        public static readonly string VALMETRA_AdobeAppDataKeyLaunches = "OMCK6";
        public static readonly string VALMETRA_AdobeAppDataKeySuccessfulCloseOnLastUse = "OMCK7";

        public static readonly string VALMETRA_PauseDate = "VALMETRA_PAUSE";

        /// <summary>
        /// Event and variable names in the "a." namespace, built from plain string constants.
        /// </summary>
        public static readonly string VALMETRA_AppInstallEventName = "a.InstallEvent";
        public static readonly string VALMETRA_AppUpgradeEventName = "a.UpgradeEvent";
        public static readonly string VALMETRA_DailyEngagedUserEventName = "a.DailyEngUserEvent";
        public static readonly string VALMETRA_MonthlyEngagedUserEventName = "a.MonthlyEngUserEvent";
        public static readonly string VALMETRA_AppLaunchEvent = "a.LaunchEvent";
        public static readonly string VALMETRA_AppCrashEvent = "a.CrashEvent";
       
        public static readonly string VALMETRA_AppInstallDateVar = "a.InstallDate";
        public static readonly string VALMETRA_AppIDVar = "a.AppID";
        public static readonly string VALMETRA_AppLaunchNumberVar = "a.Launches";
        public static readonly string VALMETRA_DaysSinceFirstUseVar = "a.DaysSinceFirstUse";
        public static readonly string VALMETRA_DaysSinceLastUseVar = "a.DaysSinceLastUse";
        public static readonly string VALMETRA_HourOfDayVar = "a.HourOfDay";
        public static readonly string VALMETRA_DayOfWeekVar = "a.DayOfWeek";
        public static readonly string VALMETRA_AppEnvironmentVar = "a.OSEnvironment";
        public static readonly string VALMETRA_DaysSinceLastUpgradeVar = "a.DaysSinceLastUpgrade";
        public static readonly string VALMETRA_AppLaunchNumberSinceLastUpgradeVar = "a.LaunchesSinceUpgrade";
        public static readonly string VALMETRA_EngagedDaysMonthVar = "a.EngDaysMonth";
        public static readonly string VALMETRA_EngagedDaysLastUpgradeVar = "a.EngDaysSinceUpgrade";
        public static readonly string VALMETRA_EngagedDaysLifetimeVar = "a.EngDaysLifetime";
        public static readonly string VALMETRA_PrevSessionLength = "a.PrevSessionLength";

        /// <summary>
        /// The lookup maps this lowercase name to the "c" key, so a caller key "contextData" cleans
        /// to "c".
        /// </summary>
        public static readonly string VALMETRA_ContextDataString = "contextdata";

        /// <summary>
        /// Filled once by AppManifestProperties; null means the manifest has not been read yet.
        /// </summary>
        private static IDictionary<string, string> _properties;
        /// <summary>
        /// Built on the first ValmetraStringLookup call and reused after that.
        /// </summary>
        private static IDictionary<string, string> _valmetraLookup = null;
        /// <summary>
        /// Null until the first GetDeviceInfo call, then a concurrent dictionary filled by a
        /// background query. Fewer than DEVICE_PROPERTIES_COUNT entries means the query has not
        /// finished or returned fewer properties.
        /// </summary>
        private static IDictionary<string, string> _deviceProperties = null;
        /// <summary>
        /// Incremented on every GetDeviceInfo call and never reset. It is shared by
        /// GetDefaultUserAgent and GetPlatform, so once one getter has spent the 20-call budget,
        /// the other gets no further waiting.
        /// </summary>
        private static int _devicePropertiesLookupCount = 0;
        private static readonly int DEVICE_PROPERTIES_LOOKUP_MAX = 20;
        /// <summary>
        /// Equals the number of properties requested in GetDeviceInfo; the getters treat a
        /// dictionary this full as complete.
        /// </summary>
        private static readonly int DEVICE_PROPERTIES_COUNT = 3;
        /// <summary>
        /// Fixed device-container ID passed to PnpObject.CreateFromIdAsync.
        /// </summary>
        private static readonly string HARDWARE_ENUMERATION_IDENTIFIER = "{00000000-0000-0000-FFFF-FFFFFFFFFFFF}";
        /// <summary>
        /// These three keys are requested from the device container and are also the keys read back
        /// from _deviceProperties.
        /// </summary>
        private static readonly string PROPERTY_DISPLAY_NAME = "System.ItemNameDisplay";
        private static readonly string PROPERTY_DEVICE_MANUFACTURER = "System.Devices.Manufacturer";
        private static readonly string PROPERTY_DEVICE_MODEL = "System.Devices.ModelName";

        /// <summary>
        /// The four lists below are built lazily by their getters and then shared by reference.
        /// </summary>
        private static List<string> _validKeys = null;
        private static List<string> _validLightKeys = null;
        private static List<string> _requiredVarList = null;
        private static List<string> _requiredLightVarList = null;

        /// <summary>
        /// Cached results; an empty string means the value has not been computed yet.
        /// </summary>
        private static string _operatingSystem = string.Empty;
        private static string _platform = string.Empty;
        private static string _appID = string.Empty;
        private static string _defaultUserAgent = string.Empty;
        private static string _defaultVisitorID = string.Empty;
        private static string _carrierName = string.Empty;
        private static string _resolution = string.Empty;

        /// <summary>
        /// Set by SetDebugTracking.
        /// </summary>
        private static bool _debugTracking = false;

        /// <summary>
        /// Read in the static initializer, so it runs on first use of any member of this class. An
        /// exception here makes every member throw TypeInitializationException.
        /// </summary>
        private static ApplicationDataContainer _localSettings = ApplicationData.Current.LocalSettings;

        /// <summary>
        /// Parses the manifest on first access and caches the result. Every attribute of the first
        /// "Identity" element goes in under its own name, which is where "Version" comes from. The
        /// first attribute of the next "VisualElements" element goes in under "Title". A missing
        /// element throws FormatException.
        /// </summary>
        public static IDictionary<string, string> AppManifestProperties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new Dictionary<string, string>();
                    XDocument manifest = XDocument.Load("AppxManifest.xml");
                    using (XmlReader reader = manifest.CreateReader())
                    {
                        // On a miss the reader ends up past the last element, so IsStartElement
                        // returns false and the code throws.
                        reader.ReadToDescendant("Identity");
                        if (!reader.IsStartElement())
                        {
                            throw new FormatException("Identity tag not found in AppxManifest.xml");
                        }
                        // On the element, the first MoveToNextAttribute moves to its first attribute.
                        while (reader.MoveToNextAttribute())
                        {
                            _properties.Add(reader.Name, reader.Value);
                        }

                        // ReadToFollowing searches forward from the current position, so
                        // "VisualElements" is found only if it comes after "Identity" in document
                        // order.
                        reader.ReadToFollowing("VisualElements");
                        if (!reader.IsStartElement())
                        {
                            throw new FormatException("Identity tag not found in AppxManifest.xml");
                        }
                        // Takes whichever attribute is first in document order, not one chosen by
                        // name, and stores its value as "Title".
                        reader.MoveToFirstAttribute();
                        _properties.Add("Title", reader.Value);
                    }
                }
                return _properties;
            }
        }

        public static string GetDefaultCharSet()
        {
            return VALMETRA_DefaultCharSet;
        }

        public static string GetApplicationID()
        {
            if (string.IsNullOrEmpty(_appID))
            {
                _appID = string.IsNullOrEmpty(AnalyticsTracker.Instance.appIdOverride) ?
                    string.Format("{0}/{1}", AppManifestProperties["Title"], AppManifestProperties["Version"]) :
                    AnalyticsTracker.Instance.appIdOverride;
            }
            return _appID;
        }

        public static string GetShortAppVersion()
        {
            string shortVersion = AppManifestProperties["Version"];
            string[] versionComponents = shortVersion.Split('.');
            return string.Format("{0}.{1}",versionComponents[0],versionComponents[1]);
        }

        public static string GetFullAppVersion()
        {
            return AppManifestProperties["Version"];
        }

        /// <summary>
        /// Checks memory, then local settings, then generates a new ID. The new ID is a GUID in its
        /// default 36-character hyphenated form with each hyphen replaced by '0', so the result is
        /// 36 hex digits. It is saved right away, so the same ID survives restarts.
        /// </summary>
        public static string GetDefaultVisitorID()
        {
            if (string.IsNullOrEmpty(_defaultVisitorID))
            {
                _defaultVisitorID = LocalSettingsExtensions.GetString(_localSettings, VALMETRA_UserDefaultsKey);
                if (string.IsNullOrEmpty(_defaultVisitorID))
                {
                    _defaultVisitorID = Guid.NewGuid().ToString().Replace("-", "0");
                    LocalSettingsExtensions.SetObjectForKey(_localSettings, VALMETRA_UserDefaultsKey, _defaultVisitorID);
                }
            }
            return _defaultVisitorID;
        }

        /// <summary>
        /// The first call creates the dictionary and starts the device query without waiting for
        /// it. Each later call only blocks for 5 ms to give that query time. The try/catch covers
        /// only this synchronous part; if the query itself fails, the failure stays inside the
        /// started task, and the dictionary just stays short of DEVICE_PROPERTIES_COUNT entries.
        /// </summary>
        [SecurityCritical]
        private static void GetDeviceInfo()
        {
            try
            {
                _devicePropertiesLookupCount++;
                if (_deviceProperties != null)
                {
                    // The event is never set, so WaitOne(5) simply blocks the calling thread for 5
                    // ms.
                    using (var pause = new ManualResetEvent(false)) pause.WaitOne(5);
                    return;
                }
                // Assigned before the task starts, so later calls take the wait branch instead of
                // starting a second query.
                _deviceProperties = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
                string[] properties = {PROPERTY_DISPLAY_NAME, PROPERTY_DEVICE_MANUFACTURER, PROPERTY_DEVICE_MODEL };
                 
                Task.Factory.StartNew(async () =>
                {  
                    PnpObject deviceContainer = await PnpObject.CreateFromIdAsync(PnpObjectType.DeviceContainer, HARDWARE_ENUMERATION_IDENTIFIER, properties);
                    foreach (var property in deviceContainer.Properties)
                    {
                        // This fills the shared dictionary from the background task while other
                        // threads may be reading its Count, so it is a concurrent one.
                        _deviceProperties.Add(property.Key, property.Value.ToString());
                    }
                });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Polls by recursion. While the device data is incomplete and fewer than 20 lookups have
        /// been made, it calls GetDeviceInfo and then itself, at most 20 levels deep, so up to 19
        /// waits of 5 ms (about 95 ms). After that it builds the string from whatever has arrived
        /// and caches it, even with make and model missing.
        /// </summary>
        public static string GetDefaultUserAgent()
        {
            if (string.IsNullOrEmpty(_defaultUserAgent))
            {
                if (_deviceProperties == null || _deviceProperties.Count < DEVICE_PROPERTIES_COUNT)
                {
                    if (_devicePropertiesLookupCount < DEVICE_PROPERTIES_LOOKUP_MAX)
                    {
                        GetDeviceInfo();
                        return GetDefaultUserAgent();
                    }
                }

                // If the budget runs out before any lookup started, both parts fall back to
                // "Unknown".
                string make = (_deviceProperties == null) ? "Unknown" : _deviceProperties.ValueForKey(PROPERTY_DEVICE_MANUFACTURER);
                string model = (_deviceProperties == null) ? "Unknown" : _deviceProperties.ValueForKey(PROPERTY_DEVICE_MODEL);
                // Fixed browser-style template with three slots. Make and model are each added
                // with a "; " prefix only when non-empty. The app ID is URL-encoded after a space,
                // so "MyApp/1.0" is appended as " MyApp%2F1.0". One specific manufacturer string
                // is swapped for a longer form.
                _defaultUserAgent = string.Format("Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; Win64; x64; Trident/6.0; Touch{0}{1}){2}",
                    string.IsNullOrEmpty(make) ? "" : "; " + (make == "Microsoft" ? "Microsoft Corporation" : make),
                    string.IsNullOrEmpty(model) ? "" : "; " + model,
                    string.IsNullOrEmpty(_appID) ? "" : " " + VALMETRA_DefaultValues.UrlEncode(_appID));
            }

            return _defaultUserAgent;
        }

        /// <summary>
        /// Uses the same polling and shared budget as GetDefaultUserAgent. A null dictionary gives
        /// "Unknown Unknown", which is cached. A blank make and model returns "Unknown" without
        /// caching, so later calls try again.
        /// </summary>
        public static string GetPlatform()
        {
            if (string.IsNullOrEmpty(_platform))
            {
                if (_deviceProperties == null || _deviceProperties.Count < DEVICE_PROPERTIES_COUNT)
                {
                    if (_devicePropertiesLookupCount < DEVICE_PROPERTIES_LOOKUP_MAX)
                    {
                        GetDeviceInfo();
                        return GetPlatform();
                    }
                }

                string make = (_deviceProperties == null) ? "Unknown" : _deviceProperties.ValueForKey(PROPERTY_DEVICE_MANUFACTURER);
                string model = (_deviceProperties == null) ? "Unknown" : _deviceProperties.ValueForKey(PROPERTY_DEVICE_MODEL);

                string name = string.Format("{0} {1}", make, model);

                if (string.IsNullOrEmpty(name.Trim()))
                {
                    return "Unknown";
                }
                else
                {
                    _platform = name;
                }
            }

            return _platform;
        }

        /// <summary>
        /// Tries the current thread's CoreWindow, then the current XAML window. Both are tied to
        /// the calling thread, so a call from a background thread gets "Unknown", which is not kept
        /// and is retried next time. The bounds are doubles formatted with the current culture, for
        /// example "1366x768".
        /// </summary>
        public static string GetResolution()
        {
            if (string.IsNullOrEmpty(_resolution) || _resolution == "Unknown")
            {
                if (CoreWindow.GetForCurrentThread() != null)
                {
                    var rect = CoreWindow.GetForCurrentThread().Bounds;
                    _resolution = string.Format("{0}x{1}", rect.Width, rect.Height);
                }
                else if (Windows.UI.Xaml.Window.Current != null)
                {
                    var rect = Windows.UI.Xaml.Window.Current.Bounds;
                    _resolution = string.Format("{0}x{1}", rect.Width, rect.Height);
                }
                else
                {
                    _resolution = "Unknown";
                }
            }

            return _resolution;
        }

        /// <summary>
        /// _carrierName is assigned nowhere else in this class, so this always returns "Unknown".
        /// </summary>
        public static string GetCarrierString()
        {
            if (string.IsNullOrEmpty(_carrierName))
            {
                _carrierName = "Unknown";
            }
            return _carrierName;
        }

        /// <summary>
        /// _operatingSystem is assigned nowhere else in this class, so this always returns the same
        /// fixed string.
        /// </summary>
        public static string GetOperatingSystemString()
        {
            if (string.IsNullOrEmpty(_operatingSystem))
            {
                _operatingSystem = "Windows 8";
            }
            return _operatingSystem;
        }

        /// <summary>
        /// A non-empty trackServer is returned as given. Otherwise the host is built from the first
        /// comma-separated report suite ID, with '_' and '.' turned into '-', plus a data-center
        /// number. For example, "my_app.prod,other" with "DC2" becomes "my-app-prod.122." followed
        /// by the fixed domain. Any other data center, including null, gives "112".
        /// </summary>
        public static string GetTrackingServer(string trackServer, string reportSuiteIDs, string dataCenter, bool ssl)
        {
            if (string.IsNullOrEmpty(trackServer))
            {
                string[] rsidComponents = reportSuiteIDs.Split(',');
                string uRsid = VALMETRA_DefaultValues.UrlEncode(rsidComponents[0].Replace('_', '-').Replace('.', '-'));
                if (!string.IsNullOrEmpty(dataCenter))
                {
                    dataCenter = dataCenter.ToLower();
                }

                if (dataCenter == "dc2" || dataCenter == "122")
                {
                    dataCenter = "122";
                }
                else
                {
                    dataCenter = "112";
                }

                trackServer = string.Format("{0}.{1}.2o7.net", uRsid, dataCenter);
            }
            return trackServer;
        }

        /// <summary>
        /// Built once with nine fixed keys plus pev1 to pev3, twelve in all. The cached list is
        /// returned by reference, so any change a caller makes is seen by every later caller.
        /// </summary>
        public static List<string> RequiredVarList()
        {
            if (_requiredVarList == null)
            {
                _requiredVarList = new List<string>();
                _requiredVarList.Add(VALMETRA_VisitorID);
                _requiredVarList.Add(VALMETRA_CharacterSet);
                _requiredVarList.Add(VALMETRA_VisitorNamespace);
                _requiredVarList.Add(VALMETRA_PageName);
                _requiredVarList.Add(VALMETRA_PageURL);
                _requiredVarList.Add(VALMETRA_Referrer);
                _requiredVarList.Add(VALMETRA_CurrencyCode);
                _requiredVarList.Add(VALMETRA_PageEvent);
                _requiredVarList.Add(VALMETRA_Timestamp);
                foreach (string key in PevParameters())
                {
                    _requiredVarList.Add(key);
                }

            }
            return _requiredVarList;
        }

        /// <summary>
        /// Six keys, built once and returned by reference like RequiredVarList.
        /// </summary>
        public static List<string> RequiredLightVarList()
        {
            if (_requiredLightVarList == null)
            {
                _requiredLightVarList = new List<string>();
                _requiredLightVarList.Add(VALMETRA_CharacterSet);
                _requiredLightVarList.Add(VALMETRA_VisitorNamespace);
                _requiredLightVarList.Add(VALMETRA_LightProfileID);
                _requiredLightVarList.Add(VALMETRA_LightStoreForSeconds);
                _requiredLightVarList.Add(VALMETRA_LightIncrementBy);
                _requiredLightVarList.Add(VALMETRA_Timestamp);
            }
            return _requiredLightVarList;
        }

        /// <summary>
        /// Returns a new list on each call, ["pev1", "pev2", "pev3"] with the current maximum of 3.
        /// </summary>
        public static List<string> PevParameters()
        {
            List<string> parameters = new List<string>();
            for (int i = 1; i <= VALMETRA_DefaultValues.VALMETRA_PEVMax; i++)
            {
                parameters.Add(string.Format("{0}{1}", VALMETRA_DefaultValues.VALMETRA_PrefixPEV, i));
            }
            return parameters;
        }

        /// <summary>
        /// Stores under the key exactly as given, with no cleaning or validity check.
        /// </summary>
        public static void SetParameter(IDictionary<string, object> dictionary, object value, string key)
        {
            VALMETRA_DefaultValues.SetParameterWithFilter(dictionary, value, key, false, false);
        }

        /// <summary>
        /// With filtering, the key is first cleaned, then checked against the light list when
        /// lightFilter is set, otherwise against the standard list. An invalid key is ignored and
        /// leaves any existing entry alone: "eVar5" is stored as "v5", while "eVar80" becomes "v80"
        /// and is dropped. Type checks are exact, so only a List&lt;string&gt;, a
        /// Dictionary&lt;string, object&gt; or a string counts as empty.
        /// </summary>
        public static void SetParameterWithFilter(IDictionary<string, object> dictionary, object value, string key, bool filter, bool lightFilter)
        {
            // A null value removes the key under the name it is stored under.
            if (value == null)
            {
                // Removal skips the validity check, so a null value removes even a key the filter
                // would reject when storing.
                dictionary.Remove(filter || lightFilter ? VALMETRA_DefaultValues.CleanParameterKey(key) : key);
                return;
            }

            bool isValid = true;
            if (filter || lightFilter)
            {
                key = VALMETRA_DefaultValues.CleanParameterKey(key);
                isValid = lightFilter ? VALMETRA_DefaultValues.IsLightParameterKeyValid(key) : VALMETRA_DefaultValues.IsParameterKeyValid(key);
            }

            if (isValid)
            {
                Type classType = value.GetType();
                if (classType == typeof(List<string>) && (value as List<string>).Count == 0)
                {
                    dictionary.Remove(key);
                    return;
                }

                if (classType == typeof(Dictionary<string, object>) && (value as Dictionary<string, object>).Count == 0)
                {
                    dictionary.Remove(key);
                    return;
                }

                if (classType == typeof(string) && string.IsNullOrEmpty((string)value))
                {
                    dictionary.Remove(key);
                    return;
                }

                dictionary.SetObjectForKey(key, value);
            }
        }

        /// <summary>
        /// Cleans each key and appends it without a validity check or de-duplication, so ["prop1",
        /// "eVar2"] adds "c1" and "v2". A null list on either side does nothing.
        /// </summary>
        public static void CopyParametersToList(List<string> destinationList, List<string> sourceList)
        {
            if (destinationList == null || sourceList == null)
            {
                return;
            }

            foreach (var sourceItem in sourceList)
            {
                destinationList.Add(VALMETRA_DefaultValues.CleanParameterKey(sourceItem));
            }
        }

        public static void CopyParametersToDictionary(IDictionary<string, object> destinationDictionary, IDictionary<string, object> sourceDictionary)
        {
            CopyParametersToDictionaryWithFilter(destinationDictionary, sourceDictionary, false, false);
        }

        /// <summary>
        /// Empty strings in the source are skipped, so unlike SetParameter they do not remove an
        /// existing entry in the destination. Null values, empty lists and empty dictionaries are
        /// passed on, so they do remove the cleaned key.
        /// </summary>
        public static void CopyParametersToDictionaryWithFilter(IDictionary<string, object> destinationDictionary, IDictionary<string, object> sourceDictionary, bool filter, bool lightFilter)
        {
            if (destinationDictionary == null || sourceDictionary == null)
            {
                return;
            }

            foreach (var sourceItem in sourceDictionary)
            {
                if (sourceItem.Value != null && sourceItem.Value.GetType() == typeof(string))
                {
                    if (!string.IsNullOrEmpty((string)sourceItem.Value))
                    {
                        VALMETRA_DefaultValues.SetParameterWithFilter(destinationDictionary, sourceItem.Value, sourceItem.Key, filter, lightFilter);
                    }
                }
                else
                {
                    VALMETRA_DefaultValues.SetParameterWithFilter(destinationDictionary, sourceItem.Value, sourceItem.Key, filter, lightFilter);
                }
            }
        }

        /// <summary>
        /// Appends "&amp;key=value" for each entry in enumeration order, so a non-empty result
        /// starts with '&amp;' and an empty dictionary gives "". Values must be non-null, because
        /// GetType is called on each one. Empty strings add nothing.
        /// </summary>
        public static string SerializeToQueryString(IDictionary<string, object> dictionary)
        {
            string retval = string.Empty;
            foreach (var item in dictionary)
            {
                if( item.Key.GetType() == typeof(string) )
                {
                    object value = dictionary.ObjectForKey(item.Key);
                    Type classType = value.GetType();
                    if (classType == typeof(VALMETRA_ContextData))
                    {
                        var contextData = value as VALMETRA_ContextData;
                        // Writes the context value first, when it is non-empty, then its
                        // sub-values wrapped in the same "key." and "&.key" markers used for
                        // nested dictionaries.
                        if (contextData.Value.GetType() == typeof(string) && !string.IsNullOrEmpty(contextData.Value))
                        {
                            retval = retval + string.Format("&{0}={1}", VALMETRA_DefaultValues.UrlEncode(item.Key), VALMETRA_DefaultValues.UrlEncode(contextData.Value));
                        }
                        if (contextData.SubValues.GetType() == typeof(Dictionary<string, object>) && contextData.SubValues.Count > 0)
                        {
                            // Copies the sub-values into a plain dictionary before serializing
                            // them recursively.
                            Dictionary<string, object> mapData = new Dictionary<string, object>();
                            foreach (var subValue in contextData.SubValues)
                            {
                                mapData.SetObjectForKey(subValue.Key, subValue.Value);
                            }
                            retval = retval + string.Format("&{0}.{1}&.{2}", VALMETRA_DefaultValues.UrlEncode(item.Key), VALMETRA_DefaultValues.SerializeToQueryString(mapData), VALMETRA_DefaultValues.UrlEncode(item.Key));
                        }
                    }
                    else if (classType == typeof(string))
                    {
                        if (!string.IsNullOrEmpty((string)value))
                        {
                            retval = retval + string.Format("&{0}={1}", VALMETRA_DefaultValues.UrlEncode(item.Key), VALMETRA_DefaultValues.UrlEncode(value as string));
                        }
                    }
                    else if (classType == typeof(int) || classType == typeof(double))
                    {
                        // Numbers are written in the invariant culture, so a double always has a
                        // '.' decimal separator.
                        retval = retval + string.Format("&{0}={1}", VALMETRA_DefaultValues.UrlEncode(item.Key), VALMETRA_DefaultValues.UrlEncode(Convert.ToString(value, CultureInfo.InvariantCulture)));
                    }
                    else if (classType == typeof(Dictionary<string, object>))
                    {
                        // A nested dictionary is wrapped in open and close markers around its own
                        // serialized pairs: {"c": {"a.x": "1"}} becomes "&c.&a.x=1&.c". An empty
                        // inner dictionary still gives "&c.&.c".
                        var map = value as Dictionary<string, object>;
                        retval = retval + string.Format("&{0}.{1}&.{2}", VALMETRA_DefaultValues.UrlEncode(item.Key), VALMETRA_DefaultValues.SerializeToQueryString(map), VALMETRA_DefaultValues.UrlEncode(item.Key));
                    }
                    else if (classType == typeof(List<string>))
                    {
                        // Each list item is URL-encoded, then the items are joined with commas, so a
                        // ',', '&' or '=' inside an item does not change how the string is split.
                        retval = retval + string.Format("&{0}={1}", VALMETRA_DefaultValues.UrlEncode(item.Key), string.Join(",", (value as List<string>).ConvertAll(VALMETRA_DefaultValues.UrlEncode)));
                    }
                    else
                    {
                        // Any other value type, such as long, bool or decimal, is written as its
                        // invariant-culture text.
                        retval = retval + string.Format("&{0}={1}", VALMETRA_DefaultValues.UrlEncode(item.Key), VALMETRA_DefaultValues.UrlEncode(Convert.ToString(value, CultureInfo.InvariantCulture)));
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Keeps only ASCII letters, digits and '.', so "my key-1.x" becomes "mykey1.x". Non-ASCII
        /// letters are dropped, the result can be empty, and a null key throws.
        /// </summary>
        public static string CleanContextKey(string contextKey)
        {
            StringBuilder cleanKey = new StringBuilder(contextKey.Length);
            foreach (char c in contextKey)
            {
                if (c >= '0' && c <= '9' || c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c == '.')
                {
                    cleanKey.Append(c);
                }
            }
            return cleanKey.ToString();
        }

        /// <summary>
        /// Looks up the lowercased key first, so "PageName" becomes "pageName". On a miss, the
        /// first matching readable prefix is swapped for its short form in the lowercased key, so
        /// "eVar12" becomes "v12". With no match, TryGetValue leaves cleanKey null and the original
        /// key comes back unchanged, case included.
        /// </summary>
        public static string CleanParameterKey(string parameterKey)
        {
            IDictionary<string, string> lookup = VALMETRA_DefaultValues.ValmetraStringLookup();
            string cleanKey = string.Empty;
            lookup.TryGetValue(parameterKey.ToLower(), out cleanKey);
            if (string.IsNullOrEmpty(cleanKey))
            {
                List<string> parameterKeys = new List<string>();
                parameterKeys.Add("evar");
                parameterKeys.Add("prop");
                parameterKeys.Add("list");
                parameterKeys.Add("hier");
                parameterKeys.Add("pev");
                parameterKeys.Add("event");

                string replacementKey = string.Empty;
                for (int i = 0; i < parameterKeys.Count; i++)
                {
                    if (parameterKey.ToLower().StartsWith(parameterKeys[i]))
                    {
                        lookup.TryGetValue(parameterKeys[i], out replacementKey);
                        cleanKey = parameterKey.ToLower().Replace(parameterKeys[i], replacementKey);
                        break;
                    }
                }
            }

            return cleanKey ?? parameterKey;
        }

        /// <summary>
        /// All lookup keys are lowercase because CleanParameterKey lowercases before looking up.
        /// Several names share a target: "pagename" and "appstate" both give "pageName",
        /// "appsection" gives "server", "linkurl" and "linkname" give pev1 and pev2, and "linktype"
        /// gives "pe".
        /// </summary>
        public static IDictionary<string, string> ValmetraStringLookup()
        {
            if (_valmetraLookup == null)
            {
                _valmetraLookup = new Dictionary<string, string>();
                _valmetraLookup.Add("evar", VALMETRA_DefaultValues.VALMETRA_PrefixEvar);
                _valmetraLookup.Add("prop", VALMETRA_DefaultValues.VALMETRA_PrefixProp);
                _valmetraLookup.Add("list", VALMETRA_DefaultValues.VALMETRA_PrefixList);
                _valmetraLookup.Add("hier", VALMETRA_DefaultValues.VALMETRA_PrefixHier);
                _valmetraLookup.Add("pev", VALMETRA_DefaultValues.VALMETRA_PrefixPEV);
                _valmetraLookup.Add("event", VALMETRA_DefaultValues.VALMETRA_PrefixEvent);
                _valmetraLookup.Add(VALMETRA_DefaultValues.VALMETRA_ContextDataString, VALMETRA_DefaultValues.VALMETRA_ContextData);
                _valmetraLookup.Add("lightprofileid", VALMETRA_DefaultValues.VALMETRA_LightProfileID);
                _valmetraLookup.Add("lightstoreforseconds", VALMETRA_DefaultValues.VALMETRA_LightStoreForSeconds);
                _valmetraLookup.Add("lightincrementby", VALMETRA_DefaultValues.VALMETRA_LightIncrementBy);
                _valmetraLookup.Add("retrievelightprofiles", VALMETRA_DefaultValues.VALMETRA_RetrieveLightProfiles);
                _valmetraLookup.Add("deletelightprofiles", VALMETRA_DefaultValues.VALMETRA_DeleteLightProfiles);               
                _valmetraLookup.Add("visitorid", VALMETRA_DefaultValues.VALMETRA_VisitorID);
                _valmetraLookup.Add("charset", VALMETRA_DefaultValues.VALMETRA_CharacterSet);
                _valmetraLookup.Add("currencycode", VALMETRA_DefaultValues.VALMETRA_CurrencyCode);
                _valmetraLookup.Add("dynamicvariableprefix", VALMETRA_DefaultValues.VALMETRA_DynamicVariablePrefix);
                _valmetraLookup.Add("channel", VALMETRA_DefaultValues.VALMETRA_Channel);
                _valmetraLookup.Add("pageurl", VALMETRA_DefaultValues.VALMETRA_PageURL);
                _valmetraLookup.Add("visitornamespace", VALMETRA_DefaultValues.VALMETRA_VisitorNamespace);
                _valmetraLookup.Add("referrer", VALMETRA_DefaultValues.VALMETRA_Referrer);
                _valmetraLookup.Add("campaign", VALMETRA_DefaultValues.VALMETRA_Campaign);
                _valmetraLookup.Add("transactionid", VALMETRA_DefaultValues.VALMETRA_TransactionID);
                _valmetraLookup.Add("pagename", VALMETRA_DefaultValues.VALMETRA_PageName);
                _valmetraLookup.Add("appstate", VALMETRA_DefaultValues.VALMETRA_PageName);
                _valmetraLookup.Add("appsection", VALMETRA_DefaultValues.VALMETRA_Server);
                _valmetraLookup.Add("geozip", VALMETRA_DefaultValues.VALMETRA_Zip);
                _valmetraLookup.Add("geostate", VALMETRA_DefaultValues.VALMETRA_State);
                _valmetraLookup.Add("linkurl", string.Format("{0}1", VALMETRA_DefaultValues.VALMETRA_PrefixPEV));
                _valmetraLookup.Add("linkname", string.Format("{0}2", VALMETRA_DefaultValues.VALMETRA_PrefixPEV));
                _valmetraLookup.Add("linktype", VALMETRA_DefaultValues.VALMETRA_PageEvent);
                _valmetraLookup.Add("purchaseid", VALMETRA_DefaultValues.VALMETRA_PurchaseID);
                _valmetraLookup.Add("events", VALMETRA_DefaultValues.VALMETRA_Events);
                _valmetraLookup.Add("products", VALMETRA_DefaultValues.VALMETRA_Products);
            }

            return _valmetraLookup;
        }

        /// <summary>
        /// Valid values are 1 to VALMETRA_EvarMax inclusive. Zero and negative numbers are
        /// rejected.
        /// </summary>
        public static bool IsEvarValid(int evarNum)
        {
            if (evarNum > 0 && evarNum <= VALMETRA_DefaultValues.VALMETRA_EvarMax)
            {
                return true;
            }
            VALMETRA_DefaultValues.Debug(string.Format("ERROR: VALMETRA_Measurement: The eVar number you have entered ({0}) is not valid.  Correct values are integers 1-{1}.", evarNum, VALMETRA_DefaultValues.VALMETRA_EvarMax));
            return false;
            
        }

        /// <summary>
        /// Same check as IsEvarValid against VALMETRA_PropMax: 1 to 75 pass, while 0 and 76 fail.
        /// </summary>
        public static bool IsPropValid(int propNum)
        {
            if (propNum > 0 && propNum <= VALMETRA_DefaultValues.VALMETRA_PropMax)
            {
                return true;
            }
            VALMETRA_DefaultValues.Debug(string.Format("ERROR: VALMETRA_Measurement: The Prop number you have entered ({0}) is not valid.  Correct values are integers 1-{1}.", propNum, VALMETRA_DefaultValues.VALMETRA_PropMax));
            return false;
        }

        /// <summary>
        /// Accepts 1 to 3, the same range ValidKeys uses to generate l1 to l3.
        /// </summary>
        public static bool IsListValid(int listNum)
        {
            if (listNum > 0 && listNum <= VALMETRA_DefaultValues.VALMETRA_ListMax)
            {
                return true;
            }
            VALMETRA_DefaultValues.Debug(string.Format("ERROR: VALMETRA_Measurement: The List number you have entered ({0}) is not valid.  Correct values are integers 1-{1}.", listNum, VALMETRA_DefaultValues.VALMETRA_ListMax));
            return false;
        }

        /// <summary>
        /// Accepts 1 to 5, matching the h1 to h5 keys in ValidKeys.
        /// </summary>
        public static bool IsHierValid(int hierNum)
        {
            if (hierNum > 0 && hierNum <= VALMETRA_DefaultValues.VALMETRA_HierMax)
            {
                return true;
            }
            VALMETRA_DefaultValues.Debug(string.Format("ERROR: VALMETRA_Measurement: The Hier number you have entered ({0}) is not valid.  Correct values are integers 1-{1}.", hierNum, VALMETRA_DefaultValues.VALMETRA_HierMax));
            return false;
        }

        /// <summary>
        /// Accepts 1 to 3, matching pev1 to pev3 from PevParameters.
        /// </summary>
        public static bool IsPevValid(int pevNum)
        {
            if (pevNum > 0 && pevNum <= VALMETRA_DefaultValues.VALMETRA_PEVMax)
            {
                return true;
            }
            VALMETRA_DefaultValues.Debug(string.Format("ERROR: VALMETRA_Measurement: The PEV number you have entered ({0}) is not valid.  Correct values are integers 1-{1}.", pevNum, VALMETRA_DefaultValues.VALMETRA_PEVMax));
            return false;
        }

        /// <summary>
        /// Accepts 1 to 100, although neither valid-key list contains any event-numbered keys.
        /// </summary>
        public static bool IsEventValid(int eventNum)
        {
            if (eventNum > 0 && eventNum <= VALMETRA_DefaultValues.VALMETRA_EventsMax)
            {
                return true;
            }
            VALMETRA_DefaultValues.Debug(string.Format("ERROR: VALMETRA_Measurement: The Event number you have entered ({0}) is not valid.  Correct values are integers 1-{1}.", eventNum, VALMETRA_DefaultValues.VALMETRA_EventsMax));
            return false;
        }

        /// <summary>
        /// An exact, case-sensitive linear search, so the key must already be cleaned: "pageName"
        /// passes but "pagename" does not.
        /// </summary>
        public static bool IsParameterKeyValid(string key)
        {
            return VALMETRA_DefaultValues.ValidKeys().Contains(key);
        }

        /// <summary>
        /// Rebuilt when null or empty. It holds 25 fixed entries plus 150 c and v keys, 5 h keys
        /// and 6 l and pev keys, 186 in all. "c" appears twice because VALMETRA_ColorDepth and
        /// VALMETRA_ContextData share it, which does not affect Contains.
        /// </summary>
        public static List<string> ValidKeys()
        {
            if (_validKeys == null || (_validKeys != null && _validKeys.Count == 0))
            {
                _validKeys = new List<string>();
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_VisitorID);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_CharacterSet);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_VisitorNamespace);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_PageName);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_PageURL);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_Referrer);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_CurrencyCode);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_PageEvent);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_Timestamp);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_HitTimestamp);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_PurchaseID);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_Channel);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_Server);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_PageType);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_TransactionID);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_Campaign);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_State);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_Zip);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_Events);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_Products);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_Resolution);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_ColorDepth);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_ContextData);

                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_DeleteLightProfiles);
                _validKeys.Add(VALMETRA_DefaultValues.VALMETRA_RetrieveLightProfiles);

                for (int i = 1; i <= VALMETRA_DefaultValues.VALMETRA_PropMax; i++)
                {
                    _validKeys.Add(string.Format("{0}{1}", VALMETRA_DefaultValues.VALMETRA_PrefixProp, i));
                    _validKeys.Add(string.Format("{0}{1}", VALMETRA_DefaultValues.VALMETRA_PrefixEvar, i));
                }
                for (int i = 1; i <= VALMETRA_DefaultValues.VALMETRA_HierMax; i++)
                {
                    _validKeys.Add(string.Format("{0}{1}", VALMETRA_DefaultValues.VALMETRA_PrefixHier, i));
                }
                for (int i = 1; i <= VALMETRA_DefaultValues.VALMETRA_ListMax; i++)
                {
                    _validKeys.Add(string.Format("{0}{1}", VALMETRA_DefaultValues.VALMETRA_PrefixList, i));
                    // The pev keys reuse the list loop, which relies on VALMETRA_PEVMax equal to
                    // VALMETRA_ListMax, both 3.
                    _validKeys.Add(string.Format("{0}{1}", VALMETRA_DefaultValues.VALMETRA_PrefixPEV, i));
                }
            }

            return _validKeys;
        }

        public static bool IsLightParameterKeyValid(string key)
        {
            return VALMETRA_DefaultValues.ValidLightKeys().Contains(key);
        }

        /// <summary>
        /// Rebuilt when null or empty. It holds 9 fixed entries plus c1 to c75 and v1 to v75, 159
        /// in all, and none of the page, list, hier or pev keys.
        /// </summary>
        public static List<string> ValidLightKeys()
        {
            if (_validLightKeys == null || (_validLightKeys != null && _validLightKeys.Count == 0))
            {
                _validLightKeys = new List<string>();
                _validLightKeys.Add(VALMETRA_DefaultValues.VALMETRA_CharacterSet);
                _validLightKeys.Add(VALMETRA_DefaultValues.VALMETRA_VisitorNamespace);
                _validLightKeys.Add(VALMETRA_DefaultValues.VALMETRA_CookieDomainPeriods);
                _validLightKeys.Add(VALMETRA_DefaultValues.VALMETRA_CookieLifetime);
                _validLightKeys.Add(VALMETRA_DefaultValues.VALMETRA_LightProfileID);
                _validLightKeys.Add(VALMETRA_DefaultValues.VALMETRA_LightStoreForSeconds);
                _validLightKeys.Add(VALMETRA_DefaultValues.VALMETRA_LightIncrementBy);
                _validLightKeys.Add(VALMETRA_DefaultValues.VALMETRA_DeleteLightProfiles);
                _validLightKeys.Add(VALMETRA_DefaultValues.VALMETRA_Timestamp);

                for (int i = 1; i <= VALMETRA_DefaultValues.VALMETRA_PropMax; i++)
                {
                    _validLightKeys.Add(string.Format("{0}{1}", VALMETRA_DefaultValues.VALMETRA_PrefixProp, i));
                    _validLightKeys.Add(string.Format("{0}{1}", VALMETRA_DefaultValues.VALMETRA_PrefixEvar, i));
                }
            }

            return _validLightKeys;
        }

        /// <summary>
        /// Tries int first, then double with the current culture's default number styles, so "42",
        /// "1e3" and, in a culture with ',' as the decimal separator, "1,5" all return true.
        /// </summary>
        public static bool IsNumber(string value)
        {
            int intValue;
            if (int.TryParse(value, out intValue))
            {
                return true;
            }

            double doubleValue;
            if (double.TryParse(value, out doubleValue))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the flag that Debug reads.
        /// </summary>
        public static void SetDebugTracking(bool enabled)
        {
            _debugTracking = enabled;
        }

        public static void Debug(string text)
        {
            if (_debugTracking)
            {
            }
        }

        /// <summary>
        /// Returns null rather than "" for empty input; string.Format prints a null argument as
        /// nothing, so such pairs serialize as "key=". Everything except unreserved characters is
        /// percent-encoded, so "a b/c" becomes "a%20b%2Fc".
        /// </summary>
        public static string UrlEncode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            return Uri.EscapeDataString(text);
        }

        /// <summary>
        /// Mirrors UrlEncode, returning null for empty input and reversing percent-encoding
        /// otherwise.
        /// </summary>
        public static string UrlDecode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            
            return Uri.UnescapeDataString(text);
        }

        /// <summary>
        /// Returns whole seconds since the Unix epoch, as text, computed from the local clock
        /// converted to UTC. Convert.ToInt64 rounds to the nearest second instead of truncating.
        /// absValue changes the result only when the clock is before 1970 and the difference is
        /// negative.
        /// </summary>
        public static string TimeSince1970(bool absValue)
        {
            DateTime localTime = DateTime.Now;
            DateTime jan1St1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            
            if(absValue)
            {
                TimeSpan timeSinceEpoch = localTime.ToUniversalTime() - jan1St1970;
                long absTimePassed = Math.Abs(Convert.ToInt64(timeSinceEpoch.TotalSeconds));
                return absTimePassed.ToString();
            }

            long timePassed = Convert.ToInt64((localTime.ToUniversalTime() - jan1St1970).TotalSeconds);
            return timePassed.ToString();
            
        }

    }


}
