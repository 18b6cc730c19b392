/*
 * Records app usage through the shared measurement instance and keeps per-session image counters,
 * behind an on/off switch stored in local settings. ConfigureAppMeasurement loads or seeds the
 * switch and then calls SetupTracker, which opens or creates a settings container holding three
 * integer counters and configures the measurement instance. Between sessions, SaveCountFor adds to
 * those counters. StartSession reads them, zeroes them and sends the nonzero ones as props on one
 * hit. SetupTracker must run before SaveCountFor or StartSession, because both read
 * Tracking_Container, and the tracking calls run on the thread pool with their exceptions
 * discarded.
 */
using System;
using System.Collections.Generic;
using Windows.ApplicationModel.Resources;
using Windows.Storage;
using Windows.UI.Popups;


namespace PSExpress.Pages
{
    public static class TrackingHelper
    {
        
        private static String TRACKING_RSID = "YOUR_REPORT_SUITE_ID";
        // The TRACKING_SERVER_URL setting, when present, names the tracking host instead.
        private static String TRACKING_SERVER = ApplicationData.Current.LocalSettings.Values["TRACKING_SERVER_URL"] as String ?? "metrics.example";
        private static String OMNITURE_KEY = "OmnitureEnabled";
        private static String TRACKING_CONTAINER_NAME = "OMNITURESESSIONDATA";
        private static String TRACKING_IMAGE_SAVED = "ImageSaved";
        private static String TRACKING_IMAGE_OPENED = "ImageOpened";
        private static String TRACKING_IMAGE_SHARED = "ImageShared";

        /// <summary>
        /// Each prop slot pairs with the counter key above it of the same kind; StartSession writes
        /// a counter's value into its slot.
        /// </summary>
        private static int IMAGE_SAVED_PROP = 51;
        private static int IMAGE_OPENED_PROP = 50;
        private static int IMAGE_SHARED_PROP = 52;
        /// <summary>
        /// Null until SetupTracker assigns it, and SetupTracker only assigns it while tracking is
        /// enabled.
        /// </summary>
        private static ApplicationDataContainer Tracking_Container;

        /// <summary>
        /// Starts true, but ConfigureAppMeasurement replaces it with the stored value whenever one
        /// exists.
        /// </summary>
        private static bool TrackingEnabled = true;

        public static VALMETRA.Measurement.VALMETRA_Measurement measurement = VALMETRA.Measurement.VALMETRA_Measurement.Instance;

        public static int Edit_Count = 0;
        public static int Save_Count = 0;
        public static int Share_Count = 0;

        public static void ConfigureAppMeasurement()
        {
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;

            // On first run no value is stored yet, so the default true is written. The cast
            // expects a bool, and SwitchTracking only ever stores a bool.
            if (localSettings.Values.ContainsKey(OMNITURE_KEY))
            {
                TrackingEnabled = (Boolean)localSettings.Values[OMNITURE_KEY];
            }
            else
            {
                localSettings.Values[OMNITURE_KEY] = TrackingEnabled; //default value is true
            }

            SetupTracker();
        }

        /// <summary>
        /// Being async void, callers cannot await this or see its errors. TrackingEnabled is
        /// checked on the pool thread, so a switch made right after the call still decides it. For
        /// example, "Denoise Purchase" and "Cancelled" give the state "Denoise Purchase:
        /// Cancelled".
        /// </summary>
        public static async void TrackCustomAppState(String channel, String pageName)
        {
            await System.Threading.Tasks.Task.Run(
                () =>
                {
                    if (TrackingEnabled)
                    {
                        var data = new Dictionary<string, object>();
                        try
                        {
                            measurement.TrackAppState(channel + ": " + pageName);
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                });
        }

        /// <summary>
        /// Joins with ":" and no space, so the same channel and page give a different state name
        /// than the other overload ("A:B" against "A: B"). propIndex becomes the key of the one
        /// data entry.
        /// </summary>
        public static async void TrackCustomAppState(String channel, String pageName, String propIndex, String propValue)
        {
            await System.Threading.Tasks.Task.Run(
                () =>
                {
                    if (TrackingEnabled)
                    {
                        Dictionary<string, object> data = new Dictionary<string, object>();
                        data.Add(propIndex, propValue); // Custom value for channel
                        try
                        {
                            measurement.TrackAppState(channel + ":" + pageName, data);
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
            );
        }

        /// <summary>
        /// Turning tracking off only stops later calls at their TrackingEnabled checks. Turning it
        /// on reruns SetupTracker, which reuses an existing container with its stored counts.
        /// </summary>
        public static void SwitchTracking(Boolean inValue)
        {
            TrackingEnabled = inValue;
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
            localSettings.Values[OMNITURE_KEY] = inValue;
            if (inValue)
            {
                SetupTracker();
            }
        }

        public static Boolean isTracking()
        {
            return TrackingEnabled;
        }

        private static void SetupTracker()
        {
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
            if (TrackingEnabled)
            {
                // A new container gets all three counters seeded with 0, so the int casts in
                // SaveCountFor and StartSession find a value. An existing container keeps the
                // counts from earlier runs.
                if (!localSettings.Containers.ContainsKey(TRACKING_CONTAINER_NAME))
                {
                    Tracking_Container = localSettings.CreateContainer(TRACKING_CONTAINER_NAME, ApplicationDataCreateDisposition.Always);
                    Tracking_Container.Values[TRACKING_IMAGE_SAVED] = 0;
                    Tracking_Container.Values[TRACKING_IMAGE_OPENED] = 0;
                    Tracking_Container.Values[TRACKING_IMAGE_SHARED] = 0;
                }
                else
                {
                    Tracking_Container = localSettings.Containers[TRACKING_CONTAINER_NAME];
                }

                // Configuration errors are discarded, while the counter container stays usable
                // either way.
                try
                {
                    measurement.ConfigureMeasurement(TRACKING_RSID, TRACKING_SERVER);
                    measurement.offlineTrackingEnabled = true;
                    measurement.ssl = true;
                    measurement.debugLogging = false;
                }
                catch (Exception ex)
                {

                }
            }
            
        }

        public enum PSXOMNITURECOUNTTYPE
        {
            IMAGEOPENED,
            IMAGESAVED,
            IMAGESHARED
        };

        public async static void StartSession()
        {
            if (TrackingEnabled)
            {
                try
                {
                    // The counters are read and zeroed on the calling thread, before the
                    // background send starts.
                    int open_count = (int)(Tracking_Container.Values[TRACKING_IMAGE_OPENED]);
                    int save_count = (int)(Tracking_Container.Values[TRACKING_IMAGE_SAVED]);
                    int share_count = (int)(Tracking_Container.Values[TRACKING_IMAGE_SHARED]);

                    // Because the counters are zeroed before the send, the next session counts
                    // from zero whether or not the send succeeds.
                    Tracking_Container.Values[TRACKING_IMAGE_SAVED] = 0;
                    Tracking_Container.Values[TRACKING_IMAGE_OPENED] = 0;
                    Tracking_Container.Values[TRACKING_IMAGE_SHARED] = 0;

                    await System.Threading.Tasks.Task.Run(
                        () =>
                        {
                            try
                            {
                                measurement.StartSession();
                                Dictionary<string, object> data = new Dictionary<string, object>();
                                // Only nonzero counts are sent. For example, opened 3, saved 0,
                                // shared 1 sets prop 50 to "3" and prop 52 to "1", and leaves prop
                                // 51 unset.
                                if (open_count != 0)
                                    measurement.SetProp(IMAGE_OPENED_PROP, open_count.ToString());
                                if (save_count != 0)
                                    measurement.SetProp(IMAGE_SAVED_PROP, save_count.ToString());
                                if (share_count != 0)
                                    measurement.SetProp(IMAGE_SHARED_PROP, share_count.ToString());

                                // The props go out on an app-state hit with an empty name, and all
                                // three are then set back to empty strings.
                                measurement.TrackAppState("");
                                measurement.SetProp(IMAGE_OPENED_PROP, "");
                                measurement.SetProp(IMAGE_SAVED_PROP, "");
                                measurement.SetProp(IMAGE_SHARED_PROP, "");
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    );
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Adds one to the chosen counter, so an opened count of 2 becomes 3. Nothing is counted
        /// while tracking is off. There is no try here, so a null container or a non-int stored
        /// value throws to the caller.
        /// </summary>
        public static void SaveCountFor(PSXOMNITURECOUNTTYPE inType)
        {
            if (TrackingEnabled)
            {
                int currentValue = 0;
                switch (inType)
                {
                    case PSXOMNITURECOUNTTYPE.IMAGEOPENED:
                        currentValue = (int)(Tracking_Container.Values[TRACKING_IMAGE_OPENED]);
                        Tracking_Container.Values[TRACKING_IMAGE_OPENED] = currentValue + 1;
                        break;
                    case PSXOMNITURECOUNTTYPE.IMAGESAVED:
                        currentValue = (int)(Tracking_Container.Values[TRACKING_IMAGE_SAVED]);
                        Tracking_Container.Values[TRACKING_IMAGE_SAVED] = currentValue + 1;
                        break;
                    case PSXOMNITURECOUNTTYPE.IMAGESHARED:
                        currentValue = (int)(Tracking_Container.Values[TRACKING_IMAGE_SHARED]);
                        Tracking_Container.Values[TRACKING_IMAGE_SHARED] = currentValue + 1;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Like StartSession this is async void, so the stop runs in the background after the call
        /// returns.
        /// </summary>
        public async static void StopSession()
        {
            if (TrackingEnabled)
            {
                await System.Threading.Tasks.Task.Run(
                    () =>
                    {
                        try
                        {
                            measurement.StopSession();
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                );
            }
        }
    }
}
