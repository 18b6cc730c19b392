// Output of the XAML compiler for FeedbackPage.xaml: its named elements and InitializeComponent.
namespace PSExpress.Pages
{
    partial class FeedbackPage : global::Windows.UI.Xaml.Controls.UserControl
    {
        private global::Windows.UI.Xaml.Controls.ToggleSwitch omnitureToggleSwitch;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Pages/FeedbackPage.xaml"));
            omnitureToggleSwitch = (global::Windows.UI.Xaml.Controls.ToggleSwitch)this.FindName("omnitureToggleSwitch");
        }
    }
}
