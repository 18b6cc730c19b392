// Output of the XAML compiler for ShareSettingsPage.xaml: its named elements and InitializeComponent.
namespace PSExpress.Pages
{
    partial class ShareSettingsPage : global::Windows.UI.Xaml.Controls.UserControl
    {
        private global::Windows.UI.Xaml.Controls.TextBlock facebookNameTextBlock;
        private global::Windows.UI.Xaml.Controls.ProgressRing facebookCheckStatusProgressRing;
        private global::Windows.UI.Xaml.Controls.Button facebookLogoutButton;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Pages/ShareSettingsPage.xaml"));
            facebookNameTextBlock = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("facebookNameTextBlock");
            facebookCheckStatusProgressRing = (global::Windows.UI.Xaml.Controls.ProgressRing)this.FindName("facebookCheckStatusProgressRing");
            facebookLogoutButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("facebookLogoutButton");
        }
    }
}
