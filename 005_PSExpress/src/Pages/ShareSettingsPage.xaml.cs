/*
 * Settings-pane control that shows the Facebook sign-in state and offers a logout button. It
 * follows the same three-way start as the Adobe ID page: offline closes the page at once, signed
 * in subscribes to the user-info event and loads the info, and signed out shows "Not Signed In".
 * Unlike that page there is no retry: the handler unsubscribes on the first reply and shows
 * whatever name came back. Logout only resets the controls and records a tracking state; it does
 * not navigate.
 */
using FBComponent;
using OzComponent;
using PSExpressUtilityComponent;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.UI.ApplicationSettings;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace PSExpress.Pages
{
    public sealed partial class ShareSettingsPage : UserControl
    {
        public ShareSettingsPage()
        {
            this.InitializeComponent();

            bool networkConnected = ApplicationUtils.IsNetworkConnected(true);
            if (!networkConnected)
            {
                // Parent is always null inside the constructor, so only the settings pane is shown
                // again.
                MySettingsBackClicked(new Object(), new RoutedEventArgs());
            }
            else if (FBConnection.GetInstance().IsLoggedIn())
            {
                // Subscribes before loading so the reply is handled even if it comes back quickly.
                FBConnection.GetInstance().LoggedInUserInfoEvent += FBLoggedInUserInfoHandler;
                FBConnection.GetInstance().LoadLoggedInUserInfo();
            }
            else
            {
                facebookNameTextBlock.Text = "Not Signed In";
                facebookLogoutButton.Visibility = Visibility.Collapsed;
                facebookCheckStatusProgressRing.IsActive = false;
            }
        }

        public void FBLoggedInUserInfoHandler(String fullName)
        {
            // Unsubscribes on the first reply whatever its value; a null name concatenates as
            // empty and shows "Signed In as : ".
            FBConnection.GetInstance().LoggedInUserInfoEvent -= FBLoggedInUserInfoHandler;

            facebookLogoutButton.Visibility = Visibility.Visible; ;
            facebookCheckStatusProgressRing.IsActive = false;
            facebookNameTextBlock.Text = "Signed In as : " + fullName;
        }

        void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            if (Parent != null && Parent.GetType() == typeof(Windows.UI.Xaml.Controls.Primitives.Popup))
                (Parent as Windows.UI.Xaml.Controls.Primitives.Popup).IsOpen = false;

            //UNINSTRUMENTED
            Windows.UI.ApplicationSettings.SettingsPane.Show();
        }

        /// <summary>
        /// Signs out first, records the tracking state, then returns the controls to the
        /// not-signed-in state shown by the constructor.
        /// </summary>
        void FacebookLogoutButtonClickHandler(object sender, RoutedEventArgs e)
        {
            FBConnection.GetInstance().Logout();

            /*
             * Post Omntire States
             */
            TrackingHelper.TrackCustomAppState("SettingsCharm", "SharingOptions: FacebookSignout ");

            facebookNameTextBlock.Text = "Not Signed In";
            facebookLogoutButton.Visibility = Visibility.Collapsed;
            facebookCheckStatusProgressRing.IsActive = false;
        }
    }
}
