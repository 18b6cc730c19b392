// Output of the XAML compiler for MainPage.xaml: its named elements and InitializeComponent.
namespace PSExpress.Pages
{
    partial class MainPage : global::Windows.UI.Xaml.Controls.Page
    {
        private global::Windows.UI.Xaml.Controls.Grid fullViewGrid;
        private global::Windows.UI.Xaml.Controls.Grid headerGrid;
        private global::Windows.UI.Xaml.Controls.Grid bodyGrid;
        private global::Windows.UI.Xaml.Controls.Canvas ICONS_2_;
        private global::Windows.UI.Xaml.Controls.Canvas ICONS_3_;
        private global::Windows.UI.Xaml.Controls.Button AdobeIDSignInButton;
        private global::Windows.UI.Xaml.Controls.Button AdobeIDSignUpButton;
        private global::Windows.UI.Xaml.Controls.TextBlock AboutPage;
        private global::PSExpress.Controls.MainTileView picturesTile;
        private global::PSExpress.Controls.MainTileView cameraTile;
        private global::PSExpress.Controls.MainTileView revelTile;
        private global::Windows.UI.Xaml.Controls.TextBlock AboutGettingStarted;
        private global::Windows.UI.Xaml.Controls.Grid HelpCarouselFlipView;
        private global::Windows.UI.Xaml.Controls.StackPanel PageSelectRectangles;
        private global::Windows.UI.Xaml.Controls.StackPanel SkipPanel;
        private global::Windows.UI.Xaml.Controls.Button SkipButton;
        private global::Windows.UI.Xaml.Controls.Grid snapViewGrid;
        private global::Windows.UI.Xaml.Controls.StackPanel snapHeaderGrid;
        private global::Windows.UI.Xaml.Controls.TextBlock snapAppName;
        private global::Windows.UI.Xaml.Controls.Grid snapBodyGrid;
        private global::PSExpress.Controls.SnappedMainTileView snapPicturesTile;
        private global::PSExpress.Controls.SnappedMainTileView snapCameraTile;
        private global::Windows.UI.Xaml.Controls.WebView LoginOptions_WebView;
        private global::PSExpress.Controls.OZDialog OZDialog;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///Pages/MainPage.xaml"));
            fullViewGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("fullViewGrid");
            headerGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("headerGrid");
            bodyGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("bodyGrid");
            ICONS_2_ = (global::Windows.UI.Xaml.Controls.Canvas)this.FindName("ICONS_2_");
            ICONS_3_ = (global::Windows.UI.Xaml.Controls.Canvas)this.FindName("ICONS_3_");
            AdobeIDSignInButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("AdobeIDSignInButton");
            AdobeIDSignUpButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("AdobeIDSignUpButton");
            AboutPage = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("AboutPage");
            picturesTile = (global::PSExpress.Controls.MainTileView)this.FindName("picturesTile");
            cameraTile = (global::PSExpress.Controls.MainTileView)this.FindName("cameraTile");
            revelTile = (global::PSExpress.Controls.MainTileView)this.FindName("revelTile");
            AboutGettingStarted = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("AboutGettingStarted");
            HelpCarouselFlipView = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("HelpCarouselFlipView");
            PageSelectRectangles = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("PageSelectRectangles");
            SkipPanel = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("SkipPanel");
            SkipButton = (global::Windows.UI.Xaml.Controls.Button)this.FindName("SkipButton");
            snapViewGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("snapViewGrid");
            snapHeaderGrid = (global::Windows.UI.Xaml.Controls.StackPanel)this.FindName("snapHeaderGrid");
            snapAppName = (global::Windows.UI.Xaml.Controls.TextBlock)this.FindName("snapAppName");
            snapBodyGrid = (global::Windows.UI.Xaml.Controls.Grid)this.FindName("snapBodyGrid");
            snapPicturesTile = (global::PSExpress.Controls.SnappedMainTileView)this.FindName("snapPicturesTile");
            snapCameraTile = (global::PSExpress.Controls.SnappedMainTileView)this.FindName("snapCameraTile");
            LoginOptions_WebView = (global::Windows.UI.Xaml.Controls.WebView)this.FindName("LoginOptions_WebView");
            OZDialog = (global::PSExpress.Controls.OZDialog)this.FindName("OZDialog");
        }
    }
}
