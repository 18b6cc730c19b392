// Output of the XAML compiler for MainTileView.xaml: its named elements and InitializeComponent.
namespace PSExpress.Controls
{
    partial class MainTileView : global::Windows.UI.Xaml.Controls.UserControl
    {
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Controls/MainTileView.xaml"));
        }
    }
}
