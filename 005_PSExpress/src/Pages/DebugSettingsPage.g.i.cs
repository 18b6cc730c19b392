// Output of the XAML compiler for DebugSettingsPage.xaml: its named elements and InitializeComponent.
namespace PSExpress.Pages
{
    partial class DebugSettingsPage : global::Windows.UI.Xaml.Controls.UserControl
    {
        private global::Windows.UI.Xaml.Controls.Button resetViewOriginalCountButton;
        private global::Windows.UI.Xaml.Controls.TextBox viewOriginalCountTextBox;
        private global::Windows.UI.Xaml.Controls.Button resetViewDifferenceCountButton;
        private global::Windows.UI.Xaml.Controls.TextBox viewDifferenceCountTextBox;
        private global::Windows.UI.Xaml.Controls.Button resetAppLaunchCountButton;
        private global::Windows.UI.Xaml.Controls.TextBox appLaunchCountTextBox;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Pages/DebugSettingsPage.xaml"));
            resetViewOriginalCountButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("resetViewOriginalCountButton");
            viewOriginalCountTextBox = (global::Windows.UI.Xaml.Controls.TextBox)this.FindName("viewOriginalCountTextBox");
            resetViewDifferenceCountButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("resetViewDifferenceCountButton");
            viewDifferenceCountTextBox = (global::Windows.UI.Xaml.Controls.TextBox)this.FindName("viewDifferenceCountTextBox");
            resetAppLaunchCountButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("resetAppLaunchCountButton");
            appLaunchCountTextBox = (global::Windows.UI.Xaml.Controls.TextBox)this.FindName("appLaunchCountTextBox");
        }
    }
}
