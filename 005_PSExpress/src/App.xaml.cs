/*
 * Starts and runs the app's one window. Launch and file activation each build the root Frame on
 * first entry, open the OzConnection resources, size the settings flyouts from the window bounds
 * and hook the SettingsPane. They then navigate to MainPage or EditPage. Each settings command
 * builds a new fixed-width Popup pinned to the right edge, and OnWindowSizeChanged keeps it there.
 * Suspending saves the share task queue and releases the OzConnection resources under a deferral,
 * and resuming reacquires them and restarts pending tasks. An open popup closes when the window is
 * deactivated, through a handler added on open and removed on close.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.ApplicationSettings;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media.Imaging;
using PSExpress.Common;
using PSExpressUtilityComponent;
using Windows.UI.Core;

using PSExpress.Pages;

using PSExpress.Source;
using System.Diagnostics;
using Windows.UI.Xaml.Input;
using Windows.UI.ViewManagement;

using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;

using PSExpress.Pages.SharePagesCollection;
using OzComponent;

using Windows.UI.Notifications;


namespace PSExpress
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public sealed partial class App : Application
    {
        /// <summary>
        /// Last known window bounds, refreshed on every size change. Its width is used to place
        /// each settings popup so the popup's right edge meets the window's right edge.
        /// </summary>
        private Rect windowBounds;
        /// <summary>
        /// View state captured when the frame is first built. This file only writes it and never
        /// reads it.
        /// </summary>
        private ApplicationViewState applicationOpenState;
        /// <summary>
        /// Fixed flyout width shared by each popup and the page it hosts. For example, a 1366-wide
        /// window puts the popup's left edge at 1366 - 346 = 1020.
        /// </summary>
        private double settingsWidth = 346;
        /// <summary>
        /// Computed once during first initialization. Size changes do not recalculate it.
        /// </summary>
        private double settingsHeight;
        /// <summary>
        /// Holds only the most recently opened flyout. Each command replaces it, so the size
        /// handler and the deactivation handler act on that popup alone.
        /// </summary>
        private Popup settingsPopup;
        /// <summary>
        /// Navigation frame that is also Window.Current.Content. Both activation paths reread it
        /// from the window, so either path reuses a frame the other built.
        /// </summary>
        Windows.UI.Xaml.Controls.Frame rootFrame;

        /// <summary>
        /// Initializes the singleton Application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            // Suspend and resume are hooked once here, so their handling does not depend on which
            // activation path built the frame.
            this.InitializeComponent();
            this.Suspending += OnSuspending;
            this.Resuming += OnResuming;
        }

        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used when the application is launched to open a specific file, to display
        /// search results, and so forth.
        /// </summary>
        /// <param name="args">Details about the launch request and process.</param>
        protected async override void OnLaunched(LaunchActivatedEventArgs args)
        {
            DebugHelper.SendDebugNotification("OnLaunched");
            TrackingHelper.ConfigureAppMeasurement();

            // A null result means no activation has run yet in this process. A frame built by an
            // earlier launch or file activation skips the setup block.
            rootFrame = Window.Current.Content as Windows.UI.Xaml.Controls.Frame;

            // Do not repeat app initialization when the Window already has content,
            // just ensure that the window is active
            if (rootFrame == null)
            {
                // The Oz client's local database is opened for the app's run.
                OzConnection.GetInstance().AcquireResources();
                // Create a Frame to act as the navigation context and navigate to the first page
                rootFrame = new Windows.UI.Xaml.Controls.Frame();

                // Place the frame in the current Window
                Window.Current.Content = rootFrame;

                // set window bounds;
                System.Diagnostics.Debug.Write(rootFrame);
                // Bounds are captured before SizeChanged is hooked. Later changes arrive only
                // through OnWindowSizeChanged.
                windowBounds = Window.Current.Bounds;
                this.applicationOpenState = ApplicationView.Value;
                if (ApplicationView.Value == ApplicationViewState.Snapped)
                {
                    // In the snapped state the height is the snapped window width plus
                    // AppConstants.SNAPVIEWWIDTH plus AppConstants.DIVIDERWIDTH.
                    this.settingsHeight = (windowBounds.Width + AppConstants.SNAPVIEWWIDTH + AppConstants.DIVIDERWIDTH);
                }
                else
                {
                    // Uses the larger window dimension so the popup still covers the full
                    // height after rotation, in the Filled state too. For example, 1366x768 gives 1366.
                    this.settingsHeight = windowBounds.Width > windowBounds.Height ? windowBounds.Width : windowBounds.Height;
                }

                // Subscribed only inside the first-activation block, so repeated activations do
                // not stack duplicate handlers. The same holds for CommandsRequested below.
                Window.Current.SizeChanged += OnWindowSizeChanged;

                // set up settings flyout
                SettingsPane mySettings = SettingsPane.GetForCurrentView();
                mySettings.CommandsRequested += MySettings_CommandsRequested;
            }

            // Content is non-null when an existing frame already shows a page. In that case the
            // page is kept, and args.Arguments is not delivered.
            if (rootFrame.Content == null)
            {
                // Launch arguments become MainPage's navigation parameter. A false return shows a
                // dialog, but the window is still activated below.
                if (!rootFrame.Navigate(typeof(MainPage), args.Arguments))
                {
                    var messageDialog = new MessageDialog("Failed to create initial page");
                    await messageDialog.ShowAsync();
                }
            }

            // Ensure the current window is active
            Window.Current.Activate();

            // Running means the app was already active. A new tracking session and the device
            // reports are sent only when the app comes from any other prior state.
            if (args.PreviousExecutionState != ApplicationExecutionState.Running)
            {
                TrackingHelper.StartSession();
                string deviceFamily = "x64";
                TrackingHelper.TrackCustomAppState("Device Family", deviceFamily);

                // Resolution is sent as text in the form width x height, for example 1366x768.
                TrackingHelper.TrackCustomAppState("ScreenResolution", Window.Current.Bounds.Width.ToString() + "x" + Window.Current.Bounds.Height.ToString());
            }
            // Runs on every launch, even when the frame already existed, so pending queued tasks
            // are restarted each time.
            TaskQueueManager.GetInstance().InitiatePendingTaskExecution();
            ShareHelper2.deleteShareCharmImages();
        }

        /// <summary>
        /// Raised each time the settings pane opens. The command list is rebuilt every time against
        /// the page currently shown.
        /// </summary>
        private void MySettings_CommandsRequested(SettingsPane sender, SettingsPaneCommandsRequestedEventArgs args)
        {
            TrackingHelper.TrackCustomAppState("SettingsCharm", "Open");
            SettingsCommand cmd = null;
            // Getting Started is left out while EditPage is shown.
            if (rootFrame.CurrentSourcePageType.Name != "EditPage")
            {
                cmd = new SettingsCommand("Startup", "Getting Started",
                (x) =>
                {
                    // From any page other than MainPage, the back stack is unwound to its root,
                    // and rootFrame is reread after each step. The page at the bottom is then cast
                    // to MainPage to open the startup screen.
                    if (rootFrame.CurrentSourcePageType.Name != "MainPage")
                    {
                        while (rootFrame.CanGoBack)
                        {
                            rootFrame.GoBack();
                            rootFrame = Window.Current.Content as Frame;
                        }
                    }
                    TrackingHelper.TrackCustomAppState("SettingsCharm", "GettingStarted");
                    (rootFrame.Content as MainPage).OpenStartupScreen();
                });
                args.Request.ApplicationCommands.Add(cmd);
            }

            // The Adobe ID, Debug, Share, About and Feedback entries are always listed. Only Getting
            // Started depends on the current page.
            cmd = new SettingsCommand("AdobeID", "Adobe ID", AdobeSettingOpen);
            args.Request.ApplicationCommands.Add(cmd);

            // Each popup command takes the same steps. It creates a light-dismiss Popup of
            // settingsWidth by settingsHeight, attaches the close and window-activation handlers,
            // sizes the hosted page to match, places it top-right and opens it.
            cmd = new SettingsCommand("Debug", "Debug", (x) =>
            {
                settingsPopup = new Popup();
                settingsPopup.Closed += OnMySettingsClosed;
                // OnMySettingsClosed removes this handler again, so each open adds one
                // subscription and the matching close takes it away.
                Window.Current.Activated += OnWindowActivated;
                settingsPopup.IsLightDismissEnabled = true;
                settingsPopup.Width = this.settingsWidth;
                settingsPopup.Height = this.settingsHeight;

                DebugSettingsPage floatingSettingsPage = new DebugSettingsPage();
                floatingSettingsPage.Width = this.settingsWidth;
                floatingSettingsPage.Height = this.settingsHeight;

                settingsPopup.Child = floatingSettingsPage;
                // Setting Left to the window width minus the flyout width docks the popup to the
                // right edge, and Top 0 aligns it with the top of the window.
                settingsPopup.SetValue(Canvas.LeftProperty, windowBounds.Width - settingsWidth);
                settingsPopup.SetValue(Canvas.TopProperty, 0);
                settingsPopup.IsOpen = true;
            });
            args.Request.ApplicationCommands.Add(cmd);

            // The label text comes from the string resources, not a literal.
            cmd = new SettingsCommand("Share", ApplicationUtils.GetStringFromResourcesForKey("SHAREING_OPTIONS_LABEL_COPY"), ShareOpen);
            args.Request.ApplicationCommands.Add(cmd);

            // Same popup steps as Debug, hosting AboutPSExpressPage.
            cmd = new SettingsCommand("About", "About", (x) =>
            {
                settingsPopup = new Popup();
                settingsPopup.Closed += OnMySettingsClosed;
                Window.Current.Activated += OnWindowActivated;
                settingsPopup.IsLightDismissEnabled = true;
                settingsPopup.Width = this.settingsWidth;
                settingsPopup.Height = this.settingsHeight;

                AboutPSExpressPage mypane = new AboutPSExpressPage();
                mypane.Width = this.settingsWidth;
                mypane.Height = this.settingsHeight;

                settingsPopup.Child = mypane;
                settingsPopup.SetValue(Canvas.LeftProperty, windowBounds.Width - settingsWidth);
                settingsPopup.SetValue(Canvas.TopProperty, 0);
                settingsPopup.IsOpen = true;
            });
            args.Request.ApplicationCommands.Add(cmd);

            // Same popup steps again, hosting FeedbackPage.
            cmd = new SettingsCommand("Feedback", "Feedback", (x) =>
            {
                settingsPopup = new Popup();
                settingsPopup.Closed += OnMySettingsClosed;
                Window.Current.Activated += OnWindowActivated;
                settingsPopup.IsLightDismissEnabled = true;
                settingsPopup.Width = this.settingsWidth;
                settingsPopup.Height = this.settingsHeight;

                FeedbackPage floatingSettingsPage = new FeedbackPage();
                floatingSettingsPage.Width = this.settingsWidth;
                floatingSettingsPage.Height = this.settingsHeight;

                settingsPopup.Child = floatingSettingsPage;
                settingsPopup.SetValue(Canvas.LeftProperty, windowBounds.Width - settingsWidth);
                settingsPopup.SetValue(Canvas.TopProperty, 0);
                settingsPopup.IsOpen = true;
            });
            args.Request.ApplicationCommands.Add(cmd);

        }

        /// <summary>
        /// Passed as a method group to its SettingsCommand. It repeats the shared popup steps with
        /// AdobeIDSettingsPage as the child.
        /// </summary>
        private void AdobeSettingOpen(IUICommand command)
        {
            settingsPopup = new Popup();
            settingsPopup.Closed += OnMySettingsClosed;
            Window.Current.Activated += OnWindowActivated;
            settingsPopup.IsLightDismissEnabled = true;
            settingsPopup.Width = this.settingsWidth;
            settingsPopup.Height = this.settingsHeight;

            AdobeIDSettingsPage floatingSettingsPage = new AdobeIDSettingsPage();
            floatingSettingsPage.Width = this.settingsWidth;
            floatingSettingsPage.Height = this.settingsHeight;

            settingsPopup.Child = floatingSettingsPage;
            settingsPopup.SetValue(Canvas.LeftProperty, windowBounds.Width - settingsWidth);
            settingsPopup.SetValue(Canvas.TopProperty, 0);
            settingsPopup.IsOpen = true;
        }

        /// <summary>
        /// Passed as a method group to the Share command. It repeats the shared popup steps with
        /// ShareSettingsPage as the child.
        /// </summary>
        private void ShareOpen(IUICommand command)
        {
            settingsPopup = new Popup();
            settingsPopup.Closed += OnMySettingsClosed;
            Window.Current.Activated += OnWindowActivated;
            settingsPopup.IsLightDismissEnabled = true;
            settingsPopup.Width = this.settingsWidth;
            settingsPopup.Height = this.settingsHeight;

            ShareSettingsPage floatingSettingsPage = new ShareSettingsPage();
            floatingSettingsPage.Width = this.settingsWidth;
            floatingSettingsPage.Height = this.settingsHeight;

            settingsPopup.Child = floatingSettingsPage;
            settingsPopup.SetValue(Canvas.LeftProperty, windowBounds.Width - settingsWidth);
            settingsPopup.SetValue(Canvas.TopProperty, 0);
            settingsPopup.IsOpen = true;
        }


        /// <summary>
        /// Updates the cached bounds and moves the last popup, open or closed, so it stays
        /// right-aligned; its height is left unchanged. For example, widening from 1024 to 1366
        /// moves the left edge from 678 to 1020.
        /// </summary>
        private void OnWindowSizeChanged(object sender, WindowSizeChangedEventArgs e)
        {
            windowBounds = Window.Current.Bounds;
            System.Diagnostics.Debug.Write(e);
            if (settingsPopup != null)
            {
                settingsPopup.SetValue(Canvas.LeftProperty, windowBounds.Width - settingsWidth);
            }

            // The current view state is reported on each size change.
            TrackingHelper.TrackCustomAppState("ScreenMode", ApplicationView.Value.ToString());

        }

        /// <summary>
        /// Opens an image file from outside the app. It runs the same first-time setup as
        /// OnLaunched when no frame exists, then routes the file according to the page currently
        /// shown.
        /// </summary>
        protected override async void OnFileActivated(FileActivatedEventArgs args)
        {
            // Only the first activated item is used. The as cast yields null when that item is not
            // a StorageFile.
            StorageFile newFile = args.Files.ElementAt(0) as StorageFile;
            DebugHelper.SendDebugNotification("On Launched from file");
            rootFrame = Window.Current.Content as Windows.UI.Xaml.Controls.Frame;

            // Do not repeat app initialization when the Window already has content,
            // just ensure that the window is active
            if (rootFrame == null)
            {
                // Unlike in OnLaunched, measurement setup and the pending task restart happen here
                // only when the frame is new.
                TrackingHelper.ConfigureAppMeasurement();
                // The Oz client's local database is opened for the app's run.
                OzConnection.GetInstance().AcquireResources();
                // Create a Frame to act as the navigation context and navigate to the first page
                rootFrame = new Windows.UI.Xaml.Controls.Frame();

                // Place the frame in the current Window
                Window.Current.Content = rootFrame;

                // set window bounds;
                System.Diagnostics.Debug.Write(rootFrame);
                windowBounds = Window.Current.Bounds;
                this.applicationOpenState = ApplicationView.Value;
                if (ApplicationView.Value == ApplicationViewState.Snapped)
                {
                    this.settingsHeight = (windowBounds.Width + AppConstants.SNAPVIEWWIDTH + AppConstants.DIVIDERWIDTH);
                }
                else
                {
                    this.settingsHeight = windowBounds.Width > windowBounds.Height ? windowBounds.Width : windowBounds.Height;
                }

                Window.Current.SizeChanged += OnWindowSizeChanged;

                // set up settings flyout
                SettingsPane mySettings = SettingsPane.GetForCurrentView();
                mySettings.CommandsRequested += MySettings_CommandsRequested;

                TaskQueueManager.GetInstance().InitiatePendingTaskExecution();
            }
            // Records whether EditPage still needs to be navigated to once the routing below has
            // run.
            bool openEditor = true;

            if (rootFrame.Content != null)
            {
                // When the editor is already shown, the file is handed to the existing page, and
                // no new navigation happens.
                if (rootFrame.CurrentSourcePageType.Name == "EditPage")
                {
                    (rootFrame.Content as EditPage).OpenNewImageWithIn(newFile);
                    openEditor = false;

                }
                else
                {
                    // Any other page is unwound to the stack root before EditPage is pushed on
                    // top.
                    if (rootFrame.CurrentSourcePageType.Name != "MainPage")
                    {
                        while (rootFrame.CanGoBack)
                        {
                            rootFrame.GoBack();
                            rootFrame = Window.Current.Content as Frame;
                        }
                    }
                }
            }
            else
            {
                // On a frame with no page yet, the file goes to MainPage as its parameter and not
                // straight to the editor.
                if (!rootFrame.Navigate(typeof(MainPage), newFile))
                {
                    var messageDialog = new MessageDialog("Failed to create initial page");
                    await messageDialog.ShowAsync();
                }
                openEditor = false;
            }

            // For a new frame, the file goes to MainPage with no editor navigation. If EditPage is
            // showing, the file opens in place. For MainPage or another page, the stack is
            // unwound, then EditPage is navigated with a local source.
            if (openEditor && !this.openEditScreenWithParams(newFile))
            {
                var messageDialog = new MessageDialog("Failed to create initial page");
                await messageDialog.ShowAsync();
            }


            // Ensure the current window is active
            Window.Current.Activate();

            // As in OnLaunched, a session starts only when the app was not already running. This
            // path records the OpenIn state.
            if (args.PreviousExecutionState != ApplicationExecutionState.Running)
            {
                TrackingHelper.StartSession();
                TrackingHelper.TrackCustomAppState("Main", "OpenIn");
            }
        }

        /// <summary>
        /// Counts an opened image, then navigates to EditPage with an
        /// EditPageInitializationParameter that marks the file as a local source. Returns the
        /// Navigate result.
        /// </summary>
        private bool openEditScreenWithParams(Windows.Storage.StorageFile newFile)
        {
            TrackingHelper.SaveCountFor(TrackingHelper.PSXOMNITURECOUNTTYPE.IMAGEOPENED);
            TrackingHelper.TrackCustomAppState("Main", "OpenIn");
            return this.rootFrame.Navigate(typeof(PSExpress.Pages.EditPage), new EditPageInitializationParameter(SOURCE_TYPE.LOCAL, newFile));
        }

        /// <summary>
        /// Invoked when application execution is being suspended.  Application state is saved
        /// without knowing whether the application will be terminated or resumed with the contents
        /// of memory still intact.
        /// </summary>
        /// <param name="sender">The source of the suspend request.</param>
        /// <param name="e">Details about the suspend request.</param>
        private async void OnSuspending(object sender, SuspendingEventArgs e)
        {
            DebugHelper.SendDebugNotification("OnSuspending");
            TrackingHelper.StopSession();
            // The deferral must be taken before the first await. Otherwise suspension can go ahead
            // as soon as the handler returns at that await.
            var deferral = e.SuspendingOperation.GetDeferral();
            // Only PSXShare tasks are saved, and the queue is saved before the OzConnection
            // resources are released.
            bool result = await TaskQueueManager.GetInstance().SaveQueueAsync(TaskType.PSXShare);
            await OzConnection.GetInstance().ReleaseResources();
            // Completing the deferral only after both awaits lets the app suspend once the save
            // and release have finished.
            deferral.Complete();
        }

        /// <summary>
        /// Reverses OnSuspending: resources are reacquired before pending tasks restart, then
        /// tracking resumes.
        /// </summary>
        private async void OnResuming(object sender, object e)
        {
            DebugHelper.SendDebugNotification("OnResuming");
            OzConnection.GetInstance().AcquireResources();
            TaskQueueManager.GetInstance().InitiatePendingTaskExecution();
            TrackingHelper.StartSession();
        }

        /// <summary>
        /// Undoes the subscription made when the popup opened, so a closed popup no longer reacts
        /// to window activation.
        /// </summary>
        private void OnMySettingsClosed(object sender, object e)
        {
            Window.Current.Activated -= OnWindowActivated;
        }

        private void OnWindowActivated(object sender, Windows.UI.Core.WindowActivatedEventArgs e)
        {
            DebugHelper.SendDebugNotification("OnWindowActivated");
            // Deactivated is tested as a flag. The CodeActivated and PointerActivated states leave
            // the popup open.
            if ((e.WindowActivationState & Windows.UI.Core.CoreWindowActivationState.Deactivated) == Windows.UI.Core.CoreWindowActivationState.Deactivated)
            {
                this.settingsPopup.IsOpen = false;
            }
        }
    }
}
