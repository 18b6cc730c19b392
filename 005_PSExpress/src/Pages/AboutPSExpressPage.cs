/*
 * Settings flyout page that shows the app's package version and returns to the settings pane. The
 * constructor fills the version text at once. The back handler closes a hosting Popup, if there is
 * one, before reopening the pane.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using PSXEditor;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace PSExpress.Pages
{
	public sealed partial class AboutPSExpressPage
	{
		public AboutPSExpressPage()
		{
			this.InitializeComponent();
			ExtractVersion();
		}
		private void MySettingsBackClicked(object sender, RoutedEventArgs e)
		{
			// When the page is not hosted in a Popup, only the settings pane is shown.
			if (this.Parent.GetType() == typeof(Popup))
			(this.Parent as Popup).IsOpen = false;
			Windows.UI.ApplicationSettings.SettingsPane.Show();
		}


        private void ExtractVersion()
        {
            PackageVersion version = Package.Current.Id.Version;
            String versionString = String.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
            Version.Text = "Version : " + versionString;
        }
    }
}
