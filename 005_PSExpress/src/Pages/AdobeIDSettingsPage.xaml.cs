/*
 * Settings-pane control that shows whether the user is signed in to the Oz connection and offers a
 * logout button. The constructor picks one of three states: offline closes the page at once,
 * signed in subscribes to the user-info event and asks for the info, and signed out shows the
 * not-signed-in label. The handler may ask for one access-token refresh when no name arrives, and
 * it stays subscribed until it finally displays a name. Logout also rewinds the root frame when it
 * is showing one of the two named pages.
 */
using OzComponent;
using PSExpressUtilityComponent;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.UI.ApplicationSettings;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace PSExpress.Pages
{
    public sealed partial class AdobeIDSettingsPage : UserControl
    {
        /// <summary>
        /// Counts token refreshes asked for while waiting for a name; capped at one so a second
        /// null is displayed instead of retried, and reset to 0 after display.
        /// </summary>
        private int refreshTries = 0;
        public AdobeIDSettingsPage()
        {
            this.InitializeComponent();

            bool networkConnected = ApplicationUtils.IsNetworkConnected(true);
            if (!networkConnected)
            {
                // During construction the control cannot have a parent yet, so the Parent null
                // check skips the popup and only the settings pane is shown again.
                MySettingsBackClicked(new Object(), new RoutedEventArgs());
            }
            else if (OzConnection.GetInstance().IsLoggedIn())
            {
                // Subscribes before the request so the reply cannot arrive with no handler
                // attached.
                OzConnection.GetInstance().LoadLoggedInUserInfoHandlerEvent += LoadLoggedInUserInfoHandler;
                OzConnection.GetInstance().LoadLoggedInUserInfo(null);
            }
            else
            {
                ozNameTextBlock.Text = ApplicationUtils.GetStringFromResourcesForKey("NOT_SIGNED_IN_LABEL");
                ozLogoutButton.Visibility = Visibility.Collapsed;
                ozCheckStatusProgressRing.IsActive = false;
            }
        }

        public void LoadLoggedInUserInfoHandler(string fullName)
        {
            // Trace: a first null with refreshTries 0 sets it to 1 and requests a refresh; a
            // second null falls through and shows the label followed by " : " and an empty name.
            if (fullName == null && refreshTries < 1)
            {
                ++refreshTries;
                OzConnection.GetInstance().RefreshAccessToken(null);
            }
            else
            {
                if (fullName == null)
                {
                    fullName = "";
                }
                refreshTries = 0;
                ozNameTextBlock.Text = ApplicationUtils.GetStringFromResourcesForKey("LOGGED_IN_AS") + " : " + fullName;
                ozLogoutButton.Visibility = Visibility.Visible;
                ozCheckStatusProgressRing.IsActive = false;
                // Unsubscribes once a name is shown; after asking for a refresh it stays
                // subscribed for the refreshed result.
                OzConnection.GetInstance().LoadLoggedInUserInfoHandlerEvent -= LoadLoggedInUserInfoHandler;
            }
        }

        void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            // Closes the hosting popup, then reopens the settings pane so that going back lands on
            // the settings list.
            if (Parent != null && Parent.GetType() == typeof(Windows.UI.Xaml.Controls.Primitives.Popup))
                ((Windows.UI.Xaml.Controls.Primitives.Popup)Parent).IsOpen = false;
            Windows.UI.ApplicationSettings.SettingsPane.Show();
        }

        void OzLogoutButtonClickHandler(object sender, RoutedEventArgs e)
        {
            OzConnection.GetInstance().Logout();

            /*
                         * Post Omntire States
                         */
            TrackingHelper.TrackCustomAppState("SettingsCharm", "SharingOptions: RevelSignout ");

            ozNameTextBlock.Text = ApplicationUtils.GetStringFromResourcesForKey("NOT_SIGNED_IN_LABEL");
            ozLogoutButton.Visibility = Visibility.Collapsed;
            ozCheckStatusProgressRing.IsActive = false;

            //We need to take the user back to the Opening Page because he is logging out
            UIElement mUIElement = Window.Current.Content;

            // Window content is used as the root Frame; on either named page the loop keeps going
            // back until the back stack is empty, re-reading the content after each step.
            if (((Frame)mUIElement).CurrentSourcePageType.Name == "RevelAlbumsPage" ||
                ((Frame)mUIElement).CurrentSourcePageType.Name == "RevelAssetsPage")
            {
                while (((Frame)mUIElement).CanGoBack)
                {
                    ((Frame)mUIElement).GoBack();
                    mUIElement = Window.Current.Content;
                }
            }
        }
    }
}
