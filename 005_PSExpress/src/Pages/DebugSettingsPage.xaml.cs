/*
 * Debug settings control that shows three counters kept in application settings in text boxes and
 * lets each value be written back. Each counter has its own key, and a missing key shows as "0".
 * Each reset button stores the matching box's text under that key.
 */
using PSExpressUtilityComponent;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.UI.ApplicationSettings;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace PSExpress.Pages
{
    public sealed partial class DebugSettingsPage : UserControl
    {
        public DebugSettingsPage()
        {
            this.InitializeComponent();

            appLaunchCountTextBox.Text = ApplicationSettings.GetApplicationSettingsStringForKey("AppInstance", "0");
            viewDifferenceCountTextBox.Text = ApplicationSettings.GetApplicationSettingsStringForKey("ViewDifferenceInstance", "0");
            viewOriginalCountTextBox.Text = ApplicationSettings.GetApplicationSettingsStringForKey("ViewOriginalInstance", "0");
        }
        /// <summary>
        /// Closes the hosting popup and reopens the settings pane so the user returns to the
        /// settings list.
        /// </summary>
        void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            if (Parent.GetType() == typeof(Windows.UI.Xaml.Controls.Primitives.Popup))
                (Parent as Windows.UI.Xaml.Controls.Primitives.Popup).IsOpen = false;

            //UNINSTRUMENTED
            Windows.UI.ApplicationSettings.SettingsPane.Show();
        }

        void IMSServerComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            var droppedDown = comboBox.IsDropDownOpen;
        }

        void ResetAppLaunchCountClick(object sender, RoutedEventArgs e)
        {
            // Saves the box text exactly as typed, with no check that it is a number; the other
            // two reset handlers do the same for their own keys.
            ApplicationSettings.SetApplicationSettingsStringForKey("AppInstance", appLaunchCountTextBox.Text);
        }

        void ResetViewDifferenceCountClick(object sender, RoutedEventArgs e)
        {
            ApplicationSettings.SetApplicationSettingsStringForKey("ViewDifferenceInstance", viewDifferenceCountTextBox.Text);
        }

        void ResetViewOriginalCountClick(object sender, RoutedEventArgs e)
        {
            ApplicationSettings.SetApplicationSettingsStringForKey("ViewOriginalInstance", viewOriginalCountTextBox.Text);
        }
    }
}
