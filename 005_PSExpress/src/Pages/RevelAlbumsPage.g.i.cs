// Output of the XAML compiler for RevelAlbumsPage.xaml: its named elements and InitializeComponent.
namespace PSExpress.Pages
{
    partial class RevelAlbumsPage : global::PSExpress.Common.LayoutAwarePage
    {
        private global::Windows.UI.Xaml.Controls.Grid headerGrid;
        private global::Windows.UI.Xaml.Controls.Button backButton;
        private global::Windows.UI.Xaml.Controls.TextBlock pageTitle;
        private global::Windows.UI.Xaml.Controls.Grid loggedInInformationGrid;
        private global::Windows.UI.Xaml.Controls.TextBlock loggedInUserEMailTextBlock;
        private global::Windows.UI.Xaml.Controls.Button signOutButton;
        private global::Windows.UI.Xaml.Controls.ProgressBar revelAlbumsPageProgressBar;
        private global::Windows.UI.Xaml.Controls.GridView revelAlbumsGridView;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Pages/RevelAlbumsPage.xaml"));
            headerGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("headerGrid");
            backButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("backButton");
            pageTitle = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("pageTitle");
            loggedInInformationGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("loggedInInformationGrid");
            loggedInUserEMailTextBlock = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("loggedInUserEMailTextBlock");
            signOutButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("signOutButton");
            revelAlbumsPageProgressBar = (global::Windows.UI.Xaml.Controls.ProgressBar)this.FindName("revelAlbumsPageProgressBar");
            revelAlbumsGridView = (global::Windows.UI.Xaml.Controls.GridView)this.FindName("revelAlbumsGridView");
        }
    }
}
