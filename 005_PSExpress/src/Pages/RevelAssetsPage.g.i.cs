// Output of the XAML compiler for RevelAssetsPage.xaml: its named elements and InitializeComponent.
namespace PSExpress.Pages
{
    partial class RevelAssetsPage : global::PSExpress.Common.LayoutAwarePage
    {
        private global::Windows.UI.Xaml.Controls.RowDefinition HeaderGridRow;
        private global::Windows.UI.Xaml.Controls.Grid headerGrid;
        private global::Windows.UI.Xaml.Controls.Grid bodyGrid;
        private global::Windows.UI.Xaml.Controls.GridView revelAssetsGridView;
        private global::Windows.UI.Xaml.Controls.Grid leftRow;
        private global::Windows.UI.Xaml.Controls.Grid loggedInInformationGrid;
        private global::Windows.UI.Xaml.Controls.TextBlock loggedInUserEMailTextBlock;
        private global::Windows.UI.Xaml.Controls.Button signOutButton;
        private global::Windows.UI.Xaml.Controls.Grid loggedInInformationGrid1;
        private global::Windows.UI.Xaml.Controls.ProgressBar revelAssetPageProgressBar;
        private global::Windows.UI.Xaml.Controls.TextBlock loggedInUserEMailTextBlock1;
        private global::Windows.UI.Xaml.Controls.Button signOutButton1;
        private global::Windows.UI.Xaml.Controls.Button backButton;
        private global::Windows.UI.Xaml.Controls.TextBlock pageTitle;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Pages/RevelAssetsPage.xaml"));
            HeaderGridRow = (global::Windows.UI.Xaml.Controls.RowDefinition)this.FindName("HeaderGridRow");
            headerGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("headerGrid");
            bodyGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("bodyGrid");
            revelAssetsGridView = (global::Windows.UI.Xaml.Controls.GridView)this.FindName("revelAssetsGridView");
            leftRow = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("leftRow");
            loggedInInformationGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("loggedInInformationGrid");
            loggedInUserEMailTextBlock = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("loggedInUserEMailTextBlock");
            signOutButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("signOutButton");
            loggedInInformationGrid1 = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("loggedInInformationGrid1");
            revelAssetPageProgressBar = (global::Windows.UI.Xaml.Controls.ProgressBar)this.FindName("revelAssetPageProgressBar");
            loggedInUserEMailTextBlock1 = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("loggedInUserEMailTextBlock1");
            signOutButton1 = (global::Windows.UI.Xaml.Controls.Button)this.FindName("signOutButton1");
            backButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("backButton");
            pageTitle = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("pageTitle");
        }
    }
}
