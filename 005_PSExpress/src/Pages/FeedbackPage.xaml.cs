/*
 * Feedback settings control with a toggle that turns usage tracking on and off. The constructor
 * sets the toggle from the current tracking state before it marks the page as loaded. The toggle
 * handler acts only after loading, so setting the toggle's initial value does not report or change
 * anything.
 */
using OzComponent;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.UI.ApplicationSettings;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using PSExpressUtilityComponent;

namespace PSExpress.Pages
{
    public sealed partial class FeedbackPage : UserControl
    {
        /// <summary>
        /// Stays false while the constructor sets the toggle, so the toggle handler skips that
        /// initial change.
        /// </summary>
        private bool pageLoaded;

        public FeedbackPage()
        {
            this.InitializeComponent();

            if (IsLoggedInOmniture())
            {
                this.omnitureToggleSwitch.IsOn = true;
            }
            else
            {
                this.omnitureToggleSwitch.IsOn = false;
            }
            pageLoaded = true;
        }

        private void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            if (Parent.GetType() == typeof(Windows.UI.Xaml.Controls.Primitives.Popup))
                (Parent as Windows.UI.Xaml.Controls.Primitives.Popup).IsOpen = false;

            //UNINSTRUMENTED
            Windows.UI.ApplicationSettings.SettingsPane.Show();
        }
        private bool IsLoggedInOmniture()
        {
            return TrackingHelper.isTracking();
        }

        /// <summary>
        /// Each state is recorded before tracking is switched, so the "OFF" event is still posted
        /// while tracking is on.
        /// </summary>
        void TrackingSwitchToggleEvent(object sender, RoutedEventArgs e)
        {
            if (pageLoaded)
            {
                if (((ToggleSwitch)sender).IsOn == true)
                {
                    TrackingHelper.TrackCustomAppState("SettingsCharm", "Feedback: Tracking ON");
                    TrackingHelper.SwitchTracking(true);
                }
                else if (((ToggleSwitch)sender).IsOn == false)
                {
                    TrackingHelper.TrackCustomAppState("SettingsCharm", "Feedback: Tracking OFF");
                    TrackingHelper.SwitchTracking(false);
                }
            }
        }
    }
}
