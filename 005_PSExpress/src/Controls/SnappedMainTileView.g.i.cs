// Output of the XAML compiler for SnappedMainTileView.xaml: its named elements and InitializeComponent.
namespace PSExpress.Controls
{
    partial class SnappedMainTileView : global::Windows.UI.Xaml.Controls.UserControl
    {
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Controls/SnappedMainTileView.xaml"));
        }
    }
}
