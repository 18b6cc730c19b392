/*
 * The main page routes the user from a start screen to the image editor or to the online albums. A
 * file passed in on a fresh navigation is kept in a static field, and a one-shot 100 ms timer
 * opens it in EditPage. The pictures picker and camera capture instead go straight to EditPage
 * with the chosen file. The album tile opens the albums page when signed in; otherwise it shows a
 * packaged sign-in web page, whose script notifications open a sign-in dialog whose completion
 * hides the help carousel on success.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using OzComponent;
using Windows.Storage.Pickers;
using Windows.Storage;
using PSExpress.Pages;
using PSExpress.Source;
using Windows.Media.Capture;
using Windows.UI;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml.Media.Imaging;
using PSExpressUtilityComponent;
using Windows.UI.Core;

using System.Collections.Generic;
using Windows.Data.Xml.Dom;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Notifications;
using PSExpress.Controls;

using Windows.Storage.Streams;
using VALMETRA.Measurement;

namespace PSExpress.Pages
{
    public sealed partial class MainPage : Page
    {
       
        private static bool registeredAccessTokenValidateAndRefresh = false;
        /// <summary>
        /// Holds the navigation parameter until the timer tick reads it; it is overwritten on every
        /// navigation to this page.
        /// </summary>
        static StorageFile newFile;
                 

        /// <summary>
        /// Replaced by a new dictionary on each OpenRevelDialog call and carries only the
        /// SSO_SOURCE entry.
        /// </summary>
        IDictionary<String, String> mShareProperties;



#region initialize camera
        

        /// <summary>
        /// Used as a one-shot deferral: the tick handler is attached in OnNavigatedTo and detached
        /// on its first tick.
        /// </summary>
        DispatcherTimer mTimer = new DispatcherTimer();

        public MainPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A file the app was opened with comes as the navigation parameter; the editor opens it
        /// once this page is shown.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // `as` yields null for any parameter that is not a StorageFile, so no timer starts
            // then.
            newFile = e.Parameter as StorageFile;
            // Only a new navigation opens the file, so returning to this page by going back does
            // not reopen it.
            if (newFile != null && e.NavigationMode == NavigationMode.New)
            {
                mTimer.Tick += OpenEditPageTimer;
                // The tick runs on the dispatcher later, so the move to EditPage happens after
                // OnNavigatedTo has returned.
                mTimer.Interval = TimeSpan.FromMilliseconds(100);
                mTimer.Start();
            }
        }

        private void FlipView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The carousel's page marks (PageSelectRectangles) hold no elements to follow the page.
        }

        private void OpenEditPageTimer(object sender, object e)
        {
            Frame.Navigate(typeof(EditPage), new EditPageInitializationParameter(SOURCE_TYPE.LOCAL, newFile));

            // Stopping and unsubscribing keeps this to one navigation; without it every 100 ms
            // tick would navigate again, and a later new navigation would add a second handler.
            mTimer.Stop();
            mTimer.Tick -= OpenEditPageTimer;

        }

        #endregion

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Snapped hides the carousel and the web view along with the full layout; unsnapping
            // does not show them again.
            ApplicationViewState state = ApplicationView.Value;
            if (state == ApplicationViewState.Snapped)
            {
                HelpCarouselFlipView.Visibility = Visibility.Collapsed;
                LoginOptions_WebView.Visibility = Visibility.Collapsed;
                fullViewGrid.Visibility = Visibility.Collapsed;
                snapViewGrid.Visibility = Visibility.Visible;
            }
            else
            {
                snapViewGrid.Visibility = Visibility.Collapsed;
                fullViewGrid.Visibility = Visibility.Visible;
            }
        }
        
        
        private async void PhotosTapped(object sender, TappedRoutedEventArgs e)
        {

            TrackingHelper.TrackCustomAppState("Main","Pictures Library");
            // The picker opens only when ApplicationUtils.EnsureUnsnapped returns true.
            if (ApplicationUtils.EnsureUnsnapped())
            {

              // Thumbnail view starting in the Pictures library, limited to the five JPEG and PNG
              // extensions below.
              var picker = new FileOpenPicker { ViewMode = PickerViewMode.Thumbnail, SuggestedStartLocation = PickerLocationId.PicturesLibrary, CommitButtonText = "Open image" };
              picker.FileTypeFilter.Add(".jpg");
              picker.FileTypeFilter.Add(".jpeg");
              picker.FileTypeFilter.Add(".jpe");
              picker.FileTypeFilter.Add(".png");
              picker.FileTypeFilter.Add(".jfif");
              StorageFile file = await picker.PickSingleFileAsync();


              // PickSingleFileAsync returns null when the user cancels, which leaves the user on
              // this page with nothing counted.
              if (file != null)
              {
                  TrackingHelper.TrackCustomAppState("Pictures Library", "File Selected");
                  TrackingHelper.SaveCountFor(TrackingHelper.PSXOMNITURECOUNTTYPE.IMAGEOPENED);

                  Frame.Navigate(typeof(EditPage), new EditPageInitializationParameter(SOURCE_TYPE.LOCAL, file));
              }
            }
        }

        private async void CameraTapped(object sender, TappedRoutedEventArgs e)
        {

            TrackingHelper.TrackCustomAppState("Main", "Camera");

            if (ApplicationUtils.EnsureUnsnapped())
            {
                // Initialize PhotoCaptureDialog
                var capture = new CameraCaptureUI();
                Size aspectRatio = new Size(16, 9);
                // With cropping off, the photo is returned as taken.
                capture.PhotoSettings.AllowCropping = false;

                // Capture photo
                var file = await capture.CaptureFileAsync(CameraCaptureUIMode.Photo);
                // Null when capture is cancelled; otherwise the CAMERA source type tells EditPage
                // where the file came from.
                if (file != null)
                {
                    TrackingHelper.TrackCustomAppState("Camera", "Captured");
                    TrackingHelper.SaveCountFor(TrackingHelper.PSXOMNITURECOUNTTYPE.IMAGEOPENED);

                    // Navigate to edit-page
                    Frame.Navigate(typeof(EditPage), new EditPageInitializationParameter(SOURCE_TYPE.CAMERA, file));
                }
            }
        }



        private void RevelTapped(object sender, TappedRoutedEventArgs e)
        {
            TrackingHelper.TrackCustomAppState("Main", "Revel");
            // The network check runs first, and && skips EditPage's unsnap check when offline.
            if (ApplicationUtils.IsNetworkConnected(true) && ApplicationUtils.EnsureUnsnapped())
            {
                // The albums are browsed once signed in; until then the tile asks for sign-in.
                if (OzConnection.GetInstance().IsLoggedIn())
                    Frame.Navigate(typeof(RevelAlbumsPage), null);
                else
                    InitializeWebView();
            }
        }

        void InitializeWebView()
        {
            // A page packaged with the app, loaded through the ms-appx-web scheme.
            String htmlString = "ms-appx-web:///Assets/IMS/signin.html";

            Uri myUri = new Uri(htmlString);

            LoginOptions_WebView.Visibility = Visibility.Visible;
            LoginOptions_WebView.Navigate(myUri);
        }



        /// <summary>
        /// A true result means the access token is valid, false that it is being refreshed; either
        /// way only a debug notification is sent.
        /// </summary>
        public void onAccessTokenValidateAndRefreshEvent(bool result)
        {
            if (result)
            {
                DebugHelper.SendDebugNotification("Valid Access Token Present");
            }
            else
            {
                DebugHelper.SendDebugNotification("AccessToken Expired... Refreshing!!");
            }
        }

        void InitializeWebViewSignUp() 
        {
        }

        /// <summary>
        /// Closes the sign-in web view if it is open; ScriptNotify also calls this with freshly
        /// built event args.
        /// </summary>
        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (LoginOptions_WebView.Visibility == Visibility.Visible)
            {
                LoginOptions_WebView.Visibility = Visibility.Collapsed;
            }
        }

        private async void LoginOptions_WebView_ScriptNotify(object sender, NotifyEventArgs e)
        {
            // "Cancel" closes the web view and returns early, so the login tracking at the end is
            // not recorded.
            if (e.Value == "Cancel")
            {
                TrackingHelper.TrackCustomAppState("Revel", "Cancel");

                Grid_Tapped(sender, new TappedRoutedEventArgs());
                return;
            }
            else if (e.Value == "CreateAccount")
            {
                // Both this branch and the next pass the notified value on as the SSO source.
                OpenRevelDialog(e.Value);
                 
            }
            else
            {
                OpenRevelDialog(e.Value);
            }
            // Records, for example, "Login CreateAccount" for a sign-up request.
            TrackingHelper.TrackCustomAppState("Revel", "Login " + e.Value);
        }

        private void handleLogIn()
        {
            // Runs as the dialog's completion callback; on success the carousel is hidden through
            // SkipCarousel_Click with null arguments.
            if (OzConnection.GetInstance().IsLoggedIn())
            {
                SkipCarousel_Click(null, null);
                TrackingHelper.TrackCustomAppState("CreativeCloud", "Login success");
            }
            else
                TrackingHelper.TrackCustomAppState("CreativeCloud", "Login failure");
        }

        private void OpenRevelDialog(string SsoSource)
        {
            // The web view is hidden before the dialog shows so the two never overlap.
            LoginOptions_WebView.Visibility = Visibility.Collapsed;
            mShareProperties = new Dictionary<String, String>();
            mShareProperties.Add("SSO_SOURCE", SsoSource);
            
            // The dialog receives the properties and a delegate that checks the login result once
            // it finishes.
            OZDialog.Activate(mShareProperties, delegate {
                handleLogIn();
            });

            OZDialog.Visibility = Windows.UI.Xaml.Visibility.Visible;
        }

        private void SkipCarousel_Click(object sender, RoutedEventArgs e)
        {
            HelpCarouselFlipView.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
        }

        public void OpenStartupScreen()
        { 
            // Acts only when the carousel is hidden, showing it again and closing any open sign-in
            // page.
            if (HelpCarouselFlipView.Visibility == Windows.UI.Xaml.Visibility.Collapsed)
            {
                HelpCarouselFlipView.Visibility = Windows.UI.Xaml.Visibility.Visible;
                LoginOptions_WebView.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            }        
        }

        private void SkipCarousel_Tapped(object sender, TappedRoutedEventArgs e)
        {
            HelpCarouselFlipView.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
        }

        private void AdobeIDSignUpButton_Click(object sender, RoutedEventArgs e)
        {
            // Already signed in, so neither the dialog nor the web page is needed.
            if (OzConnection.GetInstance().IsLoggedIn())
            {
                return;
            }

            OpenRevelDialog("CreateAccount");
        }

        private void AdobeIDSignInButton_Click(object sender, RoutedEventArgs e)
        {
            if (OzConnection.GetInstance().IsLoggedIn())
            {
                return;
            }
            // Sign-in goes through the web page's options, while sign-up opens the dialog directly
            // with "CreateAccount".
            InitializeWebView();
        }

    }

 

}
