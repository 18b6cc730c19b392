/*
 * Keeps launch and session history in the app's local settings and reports it as one analytics
 * call per started session. A single shared instance is created lazily under a lock and filled
 * with metric names from VALMETRA_DefaultValues. StartSession first decides whether this start
 * only resumes a short pause; if not, it rebuilds the context data, variables and event list,
 * picks the install, upgrade or launch branch, adds the generic metrics, turns the events into
 * context data, adds the previous session length and sends everything through AnalyticsTracker.
 * StopSession stores a clean-close flag and a pause time, and the next StartSession reads and then
 * clears both. Every step reads and writes the same settings keys, so the order of calls inside
 * StartSession matters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Windows.Storage;
using System.Globalization;
using Windows.System.Threading;
using Windows.ApplicationModel;
using System.Net.NetworkInformation;

namespace VALMETRA.Measurement
{
    /// <summary>
    /// Background Profile class for Adobe Measurement purposes
    /// </summary>
    internal sealed class VALMETRA_Churn
    {
        // Adobe analytics

        //*** Adobe Standard Variables ***//
        /// Configurable variables for the Background Profile.
        public double lifecycleSessionTimeout { get; set; }
        /// <summary>
        /// Upper limit in seconds for a reported previous session length; longer sessions are
        /// reported as this value.
        /// </summary>
        public double maxSessionLength { get; set; }
        /// <summary>
        /// Rebuilt on each session as "&lt;id&gt; [&lt;short version&gt;] (&lt;full version&gt;)"
        /// and used in page names and context data.
        /// </summary>
        public string appId { get; set; }
        public string currentAppVersion { get; set; }

        /// <summary>
        /// 24 * 60 * 60 = 86,400 seconds.
        /// </summary>
        internal static readonly int VALMETRA_OMNumSecondsInDay = ((24 * 60) * 60);
        /// <summary>
        /// Seconds a pause may last and still count as the same session; compared against
        /// TimeSpan.TotalSeconds.
        /// </summary>
        internal static readonly int VALMETRA_DefaultLifecycleSessionTimeout = 300;
        internal static readonly int VALMETRA_DefaultMaxSessionLength = 3600;
        internal static readonly int VALMETRA_OMEVarNameLength = 4;

        /// <summary>
        /// Local settings key for the current session's start time, stored as "r" pattern text.
        /// </summary>
        internal static readonly String VALMETRA_SessionStartTimeVar = "sessionStartTime";
        /// <summary>
        /// Variable key for the page name that marks the launch as Install, Upgrade or Launch.
        /// </summary>
        internal static readonly String VALMETRA_PageNameVar = "pageName";

        //Padlock used for thread safety when instantiating the singleton.
        private readonly static Object _padlock = new Object();
        /// <summary>
        /// Shared settings container that holds every persisted value this class reads or writes.
        /// </summary>
        private readonly ApplicationDataContainer _appData = ApplicationData.Current.LocalSettings;

        /// <summary>
        /// The only instance; every instance method reaches its state through this field rather
        /// than through this.
        /// </summary>
        private static VALMETRA_Churn _instance = null;

        //*** Instance Variables ***//
        IDictionary<string, object> _contextData;
        /// <summary>
        /// Both dictionaries and the event list are replaced in CleanInstanceVariables, so nothing
        /// from an earlier session is sent again.
        /// </summary>
        IDictionary<string, object> _variables;
        String _appInstallEvent;
        String _appUpgradeEvent;
        /// <summary>
        /// Metric names copied from VALMETRA_DefaultValues; an empty name makes the matching event
        /// or context entry be skipped.
        /// </summary>
        String _dailyEngagedUserEvent;
        String _monthlyEngagedUserEvent;
        String _appLaunchEvent;
        String _appCrashEvent;
        String _appInstallDateEvar;
        String _appIdEvar;
        String _engagedDaysLifetimeEvar;
        String _daysSinceFirstUseEvar;
        String _daysSinceLastUseEvar;
        String _appLaunchNumberEvar;
        String _hourOfDayEvar;
        String _dayOfWeekEvar;
        String _appEnvironmentEvar;
        String _daysSinceLastUpgradeEvar;
        String _appLaunchNumberSinceLastUpgradeEvar;
        String _engagedDaysMonthEvar;
        String _engagedDaysLastUpgradeEvar;
        /// <summary>
        /// Taken once per session so every date, hour and day metric of one call agrees.
        /// </summary>
        DateTime _currentDate;
        List<string> _events;

        private VALMETRA_Churn()
        {
        }

        /// <summary>
        /// Returns the most recent instance of the singleton.
        /// A new instance will be created if one is not present yet.
        /// </summary>
        public static VALMETRA_Churn Instance
        {
            get
            {
                // The lock ensures two threads cannot both see null and each build an instance.
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new VALMETRA_Churn();

                        // Runs inside the lock, so no caller sees the instance before its names
                        // and timeouts are filled in.
                        PopulateDefaults();

                        return _instance;
                    }
                    else
                    {
                        return _instance;
                    }
                }
            }
        }

        /// <summary>
        /// Populates local values with the VALMETRA_DefaultValues.
        /// </summary>
        static void PopulateDefaults()
        {
            //OM
            _instance._appInstallEvent = VALMETRA_DefaultValues.VALMETRA_AppInstallEventName;
            _instance._appUpgradeEvent = VALMETRA_DefaultValues.VALMETRA_AppUpgradeEventName;
            _instance._dailyEngagedUserEvent = VALMETRA_DefaultValues.VALMETRA_DailyEngagedUserEventName;
            _instance._monthlyEngagedUserEvent = VALMETRA_DefaultValues.VALMETRA_MonthlyEngagedUserEventName;
            _instance._appLaunchEvent = VALMETRA_DefaultValues.VALMETRA_AppLaunchEvent;
            _instance._appCrashEvent = VALMETRA_DefaultValues.VALMETRA_AppCrashEvent;
            _instance._appInstallDateEvar = VALMETRA_DefaultValues.VALMETRA_AppInstallDateVar;
            _instance._appIdEvar = VALMETRA_DefaultValues.VALMETRA_AppIDVar;
            _instance._engagedDaysLifetimeEvar = VALMETRA_DefaultValues.VALMETRA_EngagedDaysLifetimeVar;
            _instance._daysSinceFirstUseEvar = VALMETRA_DefaultValues.VALMETRA_DaysSinceFirstUseVar;
            _instance._daysSinceLastUseEvar = VALMETRA_DefaultValues.VALMETRA_DaysSinceLastUseVar;
            _instance._appLaunchNumberEvar = VALMETRA_DefaultValues.VALMETRA_AppLaunchNumberVar;
            _instance._hourOfDayEvar = VALMETRA_DefaultValues.VALMETRA_HourOfDayVar;
            _instance._dayOfWeekEvar = VALMETRA_DefaultValues.VALMETRA_DayOfWeekVar;
            _instance._appEnvironmentEvar = VALMETRA_DefaultValues.VALMETRA_AppEnvironmentVar;
            _instance._daysSinceLastUpgradeEvar = VALMETRA_DefaultValues.VALMETRA_DaysSinceLastUpgradeVar;
            _instance._appLaunchNumberSinceLastUpgradeEvar = VALMETRA_DefaultValues.VALMETRA_AppLaunchNumberSinceLastUpgradeVar;
            _instance._engagedDaysMonthEvar = VALMETRA_DefaultValues.VALMETRA_EngagedDaysMonthVar;
            _instance._engagedDaysLastUpgradeEvar = VALMETRA_DefaultValues.VALMETRA_EngagedDaysLastUpgradeVar;

            // Defaults are 300 and 3600 seconds; callers may overwrite the properties after
            // getting the instance.
            _instance.lifecycleSessionTimeout = VALMETRA_Churn.VALMETRA_DefaultLifecycleSessionTimeout;
            _instance.maxSessionLength = VALMETRA_Churn.VALMETRA_DefaultMaxSessionLength;
        }

        /// <summary>
        /// Starts a measurement session and sends the collected lifecycle data.
        /// </summary>
        public void StartSession()
        {
            //Early return if session pause registered within threshold
            if (this.SessionPauseDetected())
            {
                // A resumed pause sends nothing; the earlier session just goes on.
                return;
            }

            // Order matters: the launch-type and generic steps fill the event list that
            // HandleEvents turns into context data, and HandleSessionLength must read the pause
            // time before ClearPauseAndCrashVariables removes it.
            this.CleanInstanceVariables();
            this.SetLaunchTypeVariables();
            this.SetGenericVariables();
            this.HandleEvents();
            this.HandleSessionLength();

            // Sends the context data and variables built above in one call.
            AnalyticsTracker.Instance.TrackLink(string.Empty, "o", "VALMETRA BP Event", _instance._contextData, _instance._variables);

            // Only written when missing, so a session start kept from before, or moved forward by
            // a resume, is not overwritten.
            if (!this._appData.Values.ContainsKey(VALMETRA_SessionStartTimeVar))
            {
                this._appData.SetObjectForKey(VALMETRA_SessionStartTimeVar, _instance._currentDate.ToString("r", CultureInfo.InvariantCulture));
            }

            // Removing the clean-close flag here means a later start that finds it missing treats
            // the last session as a crash.
            this.ClearPauseAndCrashVariables();
        }

        /// <summary>
        /// Register a session close event for a later background profile session start to register a previous session.
        /// </summary>
        public void StopSession()
        {
            // These two keys are what the next StartSession uses to detect a resume, a crash and
            // the previous session length.
            _instance._appData.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeySuccessfulCloseOnLastUse, true);
            _instance._appData.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_PauseDate, DateTime.Now.ToString("r", CultureInfo.InvariantCulture));
        }

        private bool SessionPauseDetected()
        {
            // Without a stored pause time this cannot be a resume, for example after a crash or on
            // first install.
            DateTime? previousDateTime = _instance._appData.GetDateTime(VALMETRA_DefaultValues.VALMETRA_PauseDate);

            if (previousDateTime.HasValue)
            {
                TimeSpan timeSinceResumed = DateTime.Now.Subtract(previousDateTime.Value);

                DateTime? originalStartTime = _instance._appData.GetDateTime(VALMETRA_SessionStartTimeVar);

                // Example: start 10:00, paused 10:20, resumed 10:22; the 120 second gap is within
                // 300, so the start becomes 10:02 and the pause is left out of the session length.
                if (timeSinceResumed.TotalSeconds <= _instance.lifecycleSessionTimeout && originalStartTime.HasValue)
                {
                    _instance._appData.SetObjectForKey(VALMETRA_SessionStartTimeVar, originalStartTime.Value.Add(timeSinceResumed).ToString("r", CultureInfo.InvariantCulture));
                    // The pause is used up, so a later StartSession cannot count it twice.
                    this.ClearPauseAndCrashVariables();

                    return true;
                }
            }

            return false;
        }

        private void ClearPauseAndCrashVariables()
        {
            _instance._appData.ClearObject(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeySuccessfulCloseOnLastUse);
            _instance._appData.ClearObject(VALMETRA_DefaultValues.VALMETRA_PauseDate);
        }

        private void HandleSessionLength()
        {
            // Runs only on a full start; a pause no longer than the timeout was already handled by
            // SessionPauseDetected.
            DateTime? previousDateTime = _instance._appData.GetDateTime(VALMETRA_DefaultValues.VALMETRA_PauseDate);

            if (previousDateTime.HasValue)
            {
                TimeSpan timeSincePaused = _instance._currentDate.Subtract(previousDateTime.Value);

                if (timeSincePaused.TotalSeconds > _instance.lifecycleSessionTimeout)
                {
                    DateTime? originalStartTime = _instance._appData.GetDateTime(VALMETRA_SessionStartTimeVar);
                    // Length is pause time minus start time; with no stored start it falls back to
                    // the pause time and gives zero.
                    TimeSpan sessionTimespan = (((DateTime)previousDateTime).Subtract((DateTime)((originalStartTime != null) ? originalStartTime : previousDateTime)));

                    String sessionValue = sessionTimespan.TotalSeconds.ToString();
                    int sessionInt = 0;
                    // TryParse leaves 0 when the text is not a whole number, and 0 or negative
                    // lengths are not reported.
                    int.TryParse(sessionValue, out sessionInt);

                    if (sessionInt > 0)
                    {
                        // Example: 1200 seconds is sent as "1200", and 5000 seconds is capped to
                        // "3600" with the default maximum.
                        SetContextDataForKey(sessionInt <= this.maxSessionLength ? sessionValue : this.maxSessionLength.ToString(), VALMETRA_DefaultValues.VALMETRA_PrevSessionLength);
                    }

                    // Clearing the start lets StartSession store the current date as the new
                    // session's start.
                    _instance._appData.ClearObject(VALMETRA_SessionStartTimeVar);
                }
            }
        }

        private string DaysSince(DateTime fromDate, DateTime toDate)
        {
            // TimeSpan.Days drops the part of a day left over, so 1 day 23 hours gives "1".
            return toDate.Subtract(fromDate).Days.ToString();
        }

        private void SetEvent(String theEvent)
        {
            if (!string.IsNullOrEmpty(theEvent))
            {
                _instance._events.Add(theEvent);
            }
        }

        /// <summary>
        /// Note the argument order: value comes first and key second.
        /// </summary>
        private void SetContextDataForKey(String value, String key)
        {
            // Empty values or keys are skipped, so a blank name in VALMETRA_DefaultValues turns
            // that metric off.
            if (!string.IsNullOrEmpty(value) && !String.IsNullOrEmpty(key))
            {
                _instance._contextData.SetObjectForKey(key, value);
            }
        }

        private void SetVariableForKey(String value, String key)
        {
            if (!String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(key))
            {
                _instance._variables.SetObjectForKey(key, value);
            }
        }

        private void CleanInstanceVariables()
        {
            _instance._variables = new Dictionary<string, object>();
            _instance._contextData = new Dictionary<string, object>();
            _instance._events = new List<string>();

            _instance.currentAppVersion = VALMETRA_DefaultValues.GetFullAppVersion();
            _instance.appId = VALMETRA_DefaultValues.GetApplicationID();

            String userVersion = VALMETRA_DefaultValues.GetShortAppVersion(); 

            if (!string.IsNullOrEmpty(userVersion))
            {
                _instance.appId = String.Format("{0} {1}", _instance.appId, userVersion);
            }

            _instance.appId = String.Format("{0} ({1})", _instance.appId, _instance.currentAppVersion);

            _instance._currentDate = DateTime.Now;
        }

        private void SetLaunchTypeVariables()
        {
            // A missing install date is read as a first run; after the first start it is always
            // present, which the other two branches rely on.
            if (!_instance._appData.Values.ContainsKey(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyInstallDate))
            {
                this.SetInstallVariables();
                this.HandleUpgradeDateForConfigType(VALMETRA_ConfigType.Install);
            }
            else if (_instance.currentAppVersion != _instance._appData.GetString(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyLastVersionUsed))
            {
                this.SetUpgradeVariables();
                this.SetNotInstallVariables();
                this.HandleUpgradeDateForConfigType(VALMETRA_ConfigType.Upgrade);
            }
            else
            {
                this.SetLaunchVariables();
                this.SetNotInstallVariables();
                this.HandleUpgradeDateForConfigType(VALMETRA_ConfigType.Launch);
            }

            // Written after the comparison above, so the next start compares against this version.
            _instance._appData.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyLastVersionUsed, _instance.currentAppVersion);
        }

        private void HandleUpgradeDateForConfigType(VALMETRA_ConfigType configType)
        {
            // Nothing happens until an upgrade date exists, so plain installs and launches before
            // any upgrade report no upgrade metrics.
            if (_instance._appData.GetDateTime(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyUpgradeDate).HasValue)
            {
                // On an upgrade SetUpgradeVariables has just stored 0, so the count reported on
                // that start is 1.
                int launchesSinceUpgrade = _instance._appData.GetInt(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyLaunchesAfterUpgrade).Value + 1;
                SetContextDataForKey(launchesSinceUpgrade.ToString(), _instance._appLaunchNumberSinceLastUpgradeEvar);

                // Days since upgrade are sent only on plain launches; on the upgrade start itself
                // they would be 0.
                if (configType == VALMETRA_ConfigType.Launch)
                {
                    SetContextDataForKey(DaysSince(_instance._appData.GetDateTime(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyUpgradeDate).Value, _instance._currentDate), _instance._daysSinceLastUpgradeEvar);
                }

                _instance._appData.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyLaunchesAfterUpgrade, launchesSinceUpgrade);
            }
        }

        private void SetInstallVariables()
        {
            // Invariant, like the formats used for stored dates, so the separators are always slashes.
            SetContextDataForKey(_instance._currentDate.ToString("M/d/yyyy", CultureInfo.InvariantCulture), _instance._appInstallDateEvar);
            // An install is always an engaged day, so the lifetime counter gets "+1" along with
            // the daily and monthly events.
            SetContextDataForKey("+1", _instance._engagedDaysLifetimeEvar);
            SetVariableForKey(String.Format("{0} Install", _instance.appId), VALMETRA_PageNameVar);
            this.SetEvent(_instance._appInstallEvent);
            this.SetEvent(_instance._dailyEngagedUserEvent);
            this.SetEvent(_instance._monthlyEngagedUserEvent);

            // Stored after the metrics, and its presence is what sends later starts to the upgrade
            // or launch branch.
            _instance._appData.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyInstallDate, _instance._currentDate.ToString("r", CultureInfo.InvariantCulture));
        }

        private void SetUpgradeVariables()
        {
            SetVariableForKey(String.Format("{0} Upgrade", _instance.appId), VALMETRA_PageNameVar);
            this.SetEvent(_instance._appUpgradeEvent);

            _instance._appData.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyUpgradeDate, _instance._currentDate.ToString("r", CultureInfo.InvariantCulture));
            _instance._appData.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyLaunchesAfterUpgrade, 0);
        }

        private void SetLaunchVariables()
        {
            SetVariableForKey(String.Format("{0} Launch", _instance.appId), VALMETRA_PageNameVar);
        }

        private void SetNotInstallVariables()
        {
            DateTime? lastUsedDate = _instance._appData.GetDateTime(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyLastUsedDate);

            if (lastUsedDate.HasValue)
            {
                // Comparing "M/d/yyyy" text counts calendar days, so two starts a minute apart
                // across midnight still add an engaged day.
                if (_instance._currentDate.ToString("M/d/yyyy", CultureInfo.InvariantCulture) != lastUsedDate.Value.ToString("M/d/yyyy", CultureInfo.InvariantCulture))
                {
                    SetContextDataForKey("+1", _instance._engagedDaysLifetimeEvar);
                    this.SetEvent(_instance._dailyEngagedUserEvent);
                }
            }

            if (lastUsedDate.HasValue)
            {
                // Same idea by month: "yyyy/M" differs only when the month or year changes.
                if (_instance._currentDate.ToString("yyyy/M", CultureInfo.InvariantCulture) != lastUsedDate.Value.ToString("yyyy/M", CultureInfo.InvariantCulture))
                {
                    this.SetEvent(_instance._monthlyEngagedUserEvent);
                }
            }

            SetContextDataForKey(DaysSince(_instance._appData.GetDateTime(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyInstallDate).Value, _instance._currentDate), _instance._daysSinceFirstUseEvar);

            // The last used date read here is still the previous start's, since
            // SetGenericVariables overwrites it only later.
            SetContextDataForKey(DaysSince(_instance._appData.GetDateTime(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyLastUsedDate).Value, _instance._currentDate), _instance._daysSinceLastUseEvar);

            bool? sessionEndedProperly = _instance._appData.GetBool(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeySuccessfulCloseOnLastUse);

            // Only a missing flag counts as a crash; StopSession stores it and StartSession clears
            // it, so an app that never stopped leaves it missing.
            if (!sessionEndedProperly.HasValue)
            {
                this.SetEvent(_instance._appCrashEvent);
                // A crashed session has no valid start, so it is dropped and yields no previous
                // session length.
                _instance._appData.ClearObject(VALMETRA_SessionStartTimeVar);
            }
        }

        private void SetGenericVariables()
        {
            this.SetEvent(_instance._appLaunchEvent);
            SetContextDataForKey(VALMETRA_DefaultValues.GetOperatingSystemString(), _instance._appEnvironmentEvar);

            int? launchTimes = _instance._appData.GetInt(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyLaunches);

            // A missing count starts at 1, so the first ever start reports 1.
            int adobeLaunchTimes = launchTimes.HasValue ? launchTimes.Value + 1 : 1;
            _instance._appData.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyLaunches, adobeLaunchTimes);

            SetContextDataForKey(adobeLaunchTimes.ToString(), _instance._appLaunchNumberEvar);

            SetContextDataForKey(_instance.appId, _instance._appIdEvar);

            SetContextDataForKey(_instance._currentDate.Hour.ToString(), _instance._hourOfDayEvar);
            // DayOfWeek counts Sunday as 0, so this gives 1 for Sunday up to 7 for Saturday.
            SetContextDataForKey(((Int32)(_instance._currentDate.DayOfWeek + 1)).ToString(), _instance._dayOfWeekEvar);

            _instance._appData.SetObjectForKey(VALMETRA_DefaultValues.VALMETRA_AdobeAppDataKeyLastUsedDate, _instance._currentDate.ToString("r", CultureInfo.InvariantCulture));
        }

        private void HandleEvents()
        {
            foreach (string theEvent in _instance._events)
            {
                // Each event is stored under its own name with "a." removed from the value, for
                // example "a.X" gives "X"; events added twice collapse into one key.
                SetContextDataForKey(theEvent.Replace("a.", ""), theEvent);
            }
        }

        /// <summary>
        /// Selects which branch of HandleUpgradeDateForConfigType applies to the current start.
        /// </summary>
        internal enum VALMETRA_ConfigType
        {
            Install,
            Upgrade,
            Launch
        }
    }
}
