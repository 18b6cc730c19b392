// Output of the XAML compiler for OZDialog.xaml: its named elements and InitializeComponent.
namespace PSExpress.Controls
{
    partial class OZDialog : global::Windows.UI.Xaml.Controls.UserControl
    {
        private global::Windows.UI.Xaml.Controls.Grid HeaderGrid;
        private global::Windows.UI.Xaml.Controls.Grid BodyGrid;
        private global::Windows.UI.Xaml.Controls.TextBlock OzConnecting;
        private global::Windows.UI.Xaml.Controls.StackPanel UpgradePanel;
        private global::Windows.UI.Xaml.Controls.ComboBox OzCatalogComboBox;
        private global::Windows.UI.Xaml.Controls.ComboBox OzAlbumComboBox;
        private global::Windows.UI.Xaml.Controls.Button CancelButton;
        private global::Windows.UI.Xaml.Controls.Button ShareButton;
        private global::Windows.UI.Xaml.Controls.Button UpgradeButton;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Controls/OZDialog.xaml"));
            HeaderGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("HeaderGrid");
            BodyGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("BodyGrid");
            OzConnecting = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("OzConnecting");
            UpgradePanel = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("UpgradePanel");
            OzCatalogComboBox = (global::Windows.UI.Xaml.Controls.ComboBox)this.FindName("OzCatalogComboBox");
            OzAlbumComboBox = (global::Windows.UI.Xaml.Controls.ComboBox)this.FindName("OzAlbumComboBox");
            CancelButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("CancelButton");
            ShareButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("ShareButton");
            UpgradeButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("UpgradeButton");
        }
    }
}
