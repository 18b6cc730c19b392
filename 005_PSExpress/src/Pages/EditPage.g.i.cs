// Output of the XAML compiler for EditPage.xaml: its named elements and InitializeComponent.
namespace PSExpress.Pages
{
    partial class EditPage : global::PSExpress.Common.LayoutAwarePage
    {
        private global::Windows.UI.Xaml.Controls.Button backButton;
        private global::Windows.UI.Xaml.Controls.TextBlock ImageText;
        private global::Windows.UI.Xaml.Controls.StackPanel CropPanel;
        private global::Windows.UI.Xaml.Controls.ComboBox CropConstraintComboBox;
        private global::Windows.UI.Xaml.Controls.ComboBox CropHandleComboBox;
        private global::Windows.UI.Xaml.Controls.Button CropDragInButton;
        private global::Windows.UI.Xaml.Controls.Button CropDragOutButton;
        private global::Windows.UI.Xaml.Controls.Button ApplyCropButton;
        private global::Windows.UI.Xaml.Controls.TextBlock CropText;
        private global::Windows.UI.Xaml.Controls.StackPanel CorrectionsPanel;
        private global::Windows.UI.Xaml.Controls.ComboBox CorrectionComboBox;
        private global::Windows.UI.Xaml.Controls.Button CorrectionDownButton;
        private global::Windows.UI.Xaml.Controls.Button CorrectionUpButton;
        private global::Windows.UI.Xaml.Controls.Button LooksButton;
        private global::Windows.UI.Xaml.Controls.TextBlock DevelopText;
        private global::Windows.UI.Xaml.Controls.Button SaveButton;
        private global::Windows.UI.Xaml.Controls.Button ShareToOzButton;
        private global::Windows.UI.Xaml.Controls.Button ShareToFacebookButton;
        private global::PSExpress.Controls.OZDialog OZDialog;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Pages/EditPage.xaml"));
            backButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("backButton");
            ImageText = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("ImageText");
            CropPanel = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("CropPanel");
            CropConstraintComboBox = (global::Windows.UI.Xaml.Controls.ComboBox)this.FindName("CropConstraintComboBox");
            CropHandleComboBox = (global::Windows.UI.Xaml.Controls.ComboBox)this.FindName("CropHandleComboBox");
            CropDragInButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("CropDragInButton");
            CropDragOutButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("CropDragOutButton");
            ApplyCropButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("ApplyCropButton");
            CropText = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("CropText");
            CorrectionsPanel = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("CorrectionsPanel");
            CorrectionComboBox = (global::Windows.UI.Xaml.Controls.ComboBox)this.FindName("CorrectionComboBox");
            CorrectionDownButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("CorrectionDownButton");
            CorrectionUpButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("CorrectionUpButton");
            LooksButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("LooksButton");
            DevelopText = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("DevelopText");
            SaveButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("SaveButton");
            ShareToOzButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("ShareToOzButton");
            ShareToFacebookButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("ShareToFacebookButton");
            OZDialog = (global::PSExpress.Controls.OZDialog)this.FindName("OZDialog");
        }
    }
}
