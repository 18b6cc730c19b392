// Output of the XAML compiler for AboutPSExpressPage.xaml: its named elements and InitializeComponent.
namespace PSExpress.Pages
{
    partial class AboutPSExpressPage : global::Windows.UI.Xaml.Controls.UserControl
    {
        private global::Windows.UI.Xaml.Controls.TextBlock Version;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Pages/AboutPSExpressPage.xaml"));
            Version = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("Version");
        }
    }
}
