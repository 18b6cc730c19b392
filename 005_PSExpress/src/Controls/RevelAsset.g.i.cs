// Output of the XAML compiler for RevelAsset.xaml: its named elements and InitializeComponent.
namespace PSExpress.Controls
{
    partial class RevelAsset : global::Windows.UI.Xaml.Controls.UserControl
    {
        private global::Windows.UI.Xaml.Controls.Image ozImage;
        private global::Windows.UI.Xaml.Controls.ProgressRing ozImageActivityIndicator;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Controls/RevelAsset.xaml"));
            ozImage = (global::Windows.UI.Xaml.Controls.Image)this.FindName("ozImage");
            ozImageActivityIndicator = (global::Windows.UI.Xaml.Controls.ProgressRing)this.FindName("ozImageActivityIndicator");
        }
    }
}
