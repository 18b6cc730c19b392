using System;
using Windows.Storage;
using Windows.UI.Xaml.Media;
using Windows.ApplicationModel.Resources;

namespace PSExpress.Source
{
    /// <summary>
    /// Shared keys, product ids, UI strings and layout widths; the widths are in view pixels.
    /// </summary>
    public class AppConstants
    {
        /// <summary>
        /// These are settings key names, not server addresses; the URL values are stored under
        /// them.
        /// </summary>
        public const String SETTINGOZSERVERURL = "OZ_SERVER_URL";
        public const String SETTINGIMSSERVERURL = "IMS_SERVER_URL";
        public const String PSEXPRESSFOLDER = "psexpress";

        #region Photo Source
        
        public const String SOURCE_OZ = "SOURCE_OZ";
        public const String SOURCE_FACEBOOK = "SOURCE_Facebook";
        public const String SOURCE_NATIVE = "SOURCE_Native";
        #endregion

        public const String FILE_TYPE_JPEG = "FILE_TYPE_JPEG";
        public const String FILE_TYPE_DNG = "FILE_TYPE_DNG";
        
        public const String APPLICATION_NAME = "Adobe Photoshop Express";
        public const String OZ_THUMB_TYPE = "2xThumbnail";
        public const int SNAPVIEWWIDTH = 320;
        public const int DIVIDERWIDTH = 22;
        public const int CROPPANELMINWIDTH = 668;


        public const String RevelLearnMore = "http://www.photoapps.example/go/revel";
        public const String RevelLearnMoreText = "Learn More";
        public const String RevelAppStore = "ms-windows-store:PDP?PFN=REVEL_PACKAGE_FAMILY_NAME";
        public const String RevelAppStoreText = "Download Revel";

        /// <summary>
        /// The limit counts pixels, not bytes; for example, 8000 x 6000 = 48,000,000 is allowed and
        /// 8000 x 7000 = 56,000,000 is over.
        /// </summary>
        public const int MAXEDITIMAGESIZE = 50000000;     // 50 megapixel max

        // Minimum ratio of original to zoomed image to let user see the original
        public const double TIMES_TO_SHOW_VIEW_ORIGINAL = 2.0;

        public const String SaveString = "Save";
        public const String DoNotSaveString = "Do Not Save";
        public const String CancelString = "Cancel";
        public const String SaveDialogTitle = "Save image before closing ?";

        /// <summary>
        /// The product id has to match the in-app product id used by the store. InAppPurchase also
        /// compares against it to pick which analytics channel to report.
        /// </summary>
        public const String InAppDenoiseProduct = "AdobePSXDenoise";
        public const String InAppLooksProduct = "AdobePSXLooks";

        public const String LiveTilesFolder = "LiveTiles";      // stores generated Live Tiles

        public const int MainPage_MinWidth = 768;    // psexpress min width for MainPage
        public const int EditPage_MinWidth = 924;  // psexpress min width for EditPage
        public const int LooksScroller_MinWidth = 550;  // Below this width, the Looks scroller heading moves to the left on its own line
        /// <summary>
        /// Used together with LooksScroller_MinWidth; for example, 950 total minus 400 leaves 550
        /// for the scroller and separators.
        /// </summary>
        public const int LooksBottomBarRestWidth = 400; // AdobeBottomBar width occupied by everything except the Looks scroller and vertical separators
        public const int NR_MinWidth = 580;             // Below this width, the Noise Reduction preview clips its contents
        public const int RevelAssetPage_MinWidth = 650;
        public const int RevelAlbumPage_MinWidth = 850;
        public const int StraightenSlider_MinWidth = 300; // Extra right padding for Straighten slider, in snapped mode
    }
}
