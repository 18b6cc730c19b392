// Output of the XAML compiler for AdobeIDSettingsPage.xaml: its named elements and InitializeComponent.
namespace PSExpress.Pages
{
    partial class AdobeIDSettingsPage : global::Windows.UI.Xaml.Controls.UserControl
    {
        private global::Windows.UI.Xaml.Controls.TextBlock ozNameTextBlock;
        private global::Windows.UI.Xaml.Controls.ProgressRing ozCheckStatusProgressRing;
        private global::Windows.UI.Xaml.Controls.Button ozLogoutButton;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Pages/AdobeIDSettingsPage.xaml"));
            ozNameTextBlock = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("ozNameTextBlock");
            ozCheckStatusProgressRing = (global::Windows.UI.Xaml.Controls.ProgressRing)this.FindName("ozCheckStatusProgressRing");
            ozLogoutButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("ozLogoutButton");
        }
    }
}
