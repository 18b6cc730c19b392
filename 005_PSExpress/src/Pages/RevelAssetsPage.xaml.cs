/*
 * Shows the assets of one Revel album, passed in as the navigation parameter, in a grid, and opens
 * a clicked asset in EditPage. LoadState binds an OzAssetSource for the album to the grid. The
 * source's events switch the back button, the sign-out button and the progress bar while data
 * loads. A click asks the shared OzConnection for the asset's info, and LoadAssetInfoHandler then
 * picks a 2048 DNG proxy or the master JPEG. It reuses a copy already in the temporary folder or
 * starts a download that LoadAssetHandler completes. Both paths end in NavigateToEditPage, which
 * unwinds the frame and hands the stored payload and links to EditPage.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Data.Json;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using Windows.UI.ViewManagement;
using Windows.UI.Popups;
using PSExpress.Common;
using PSExpressUtilityComponent;
using PSExpress.Controls;
using PSExpress.Source;
using System.Runtime.InteropServices.WindowsRuntime;

using Windows.UI.Xaml.Navigation;
using OzComponent;

namespace PSExpress.Pages
{
    /// <summary>
    /// A page that displays an album title and a grid of the assets within the album.
    /// </summary>
    public sealed partial class RevelAssetsPage : LayoutAwarePage
    {
        /// <summary>
        /// Album set in LoadState; its catalog id and album id are reused for asset info requests
        /// and in the EditPage parameter.
        /// </summary>
        RevelAlbum selectedAlbum;

        /// <summary>
        /// Captured in LoadState so LoadAssetHandler can run its work through this window's
        /// dispatcher.
        /// </summary>
        Window window;

        /// <summary>
        /// Latest revision href of the last asset opened, passed on to EditPage; null when its
        /// links have none.
        /// </summary>
        string latestRevisionHREF;

        /// <summary>
        /// Payload from the last asset info response; NavigateToEditPage reads its develop
        /// settings, height and width.
        /// </summary>
        JsonObject assetPayload;

        /// <summary>
        /// Master href of the last asset opened; used to download the master JPEG and passed on to
        /// EditPage.
        /// </summary>
        string masterImageHREF;

        #region View Management

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Image downloads still pending on the shared connection are cancelled whenever this
            // page is left.
            OzConnection.GetInstance().cancelPendingImageDownloadOperations();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ApplicationViewState viewState = ApplicationView.Value;          
            // Only the snapped state reacts; other size changes leave the page alone.
            if (viewState == ApplicationViewState.Snapped)
            {
                Window currentWindow = Window.Current;               
                // The current page is matched by its type name as a string, so only these two
                // pages trigger the unwinding.
                if ((currentWindow.Content as Frame).CurrentSourcePageType.Name == "RevelAlbumsPage" ||
                    (currentWindow.Content as Frame).CurrentSourcePageType.Name == "RevelAssetsPage")
                {
                    // Goes back until the back stack is empty, leaving the frame on its first
                    // page.
                    while ((currentWindow.Content as Frame).CanGoBack)
                    {
                        (currentWindow.Content as Frame).GoBack();
                        currentWindow = Window.Current;
                    }
                }             
            }
        }

        #endregion

        public RevelAssetsPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Populates the page with content passed during navigation.  Any saved state is also
        /// provided when recreating a page from a prior session.
        /// </summary>
        /// <param name="navigationParameter">The parameter value passed to
        /// <see cref="Frame.Navigate(Type, Object)"/> when this page was initially requested.
        /// </param>
        /// <param name="pageState">A dictionary of state preserved by this page during an earlier
        /// session.  This will be null the first time a page is visited.</param>
        protected override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {
            // The parameter must be a RevelAlbum; anything else leaves selectedAlbum null and the
            // next line throws.
            selectedAlbum = navigationParameter as RevelAlbum;
            pageTitle.Text = selectedAlbum.AlbumName;
            FetchOzAssetsForSelectedAlbum(selectedAlbum.CatalogId, selectedAlbum.OzAlbum.AlbumId);
            window = Window.Current;
            if (OzConnection.GetInstance().CurrentAccountInfo != null)
            {
                // Both greeting blocks get the same text, and the greeting grid is shown only when
                // account info exists.
                loggedInUserEMailTextBlock1.Text = loggedInUserEMailTextBlock.Text = "Hello! " + OzConnection.GetInstance().CurrentAccountInfo.FullName;
                loggedInInformationGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        ///  Keep Empty
        /// </summary>
        protected override void SaveState(Dictionary<String, Object> pageState)
        {

        }

        private void FetchOzAssetsForSelectedAlbum(string catalogId, string albumId)
        {
            // TryParse leaves the count at 0 when AlbumCount is not an integer, e.g. "12" gives 12
            // but "abc" gives 0.
            int inAlbumcount = 0;
            int.TryParse(selectedAlbum.AlbumCount, out inAlbumcount);
            OzAssetSource assetSource = new OzAssetSource(inAlbumcount, catalogId, albumId);
            // Loading disables back and sign-out and shows the progress bar, receiving reverses
            // that, and an error leaves the page.
            assetSource.RecievingMoreDataHandlerEvent += ozAssetSource_RecievingMoreDataHandlerEvent;
            assetSource.LoadingMoreDataHandlerEvent += ozAssetSource_LoadingMoreDataHandlerEvent;
            assetSource.OzAssetSourceErrorHandlerEvent += ozAssetSource_OzAssetSourceErrorHandlerEvent;
            // The same source serves as both data context and item source of the grid.
            revelAssetsGridView.DataContext = assetSource;
            revelAssetsGridView.ItemsSource = assetSource;
        }
        private async void ozAssetSource_OzAssetSourceErrorHandlerEvent()
        {
            // With no page to go back to, the error is not shown at all.
            if (Frame.CanGoBack)
            {
                Frame.GoBack();
                var messageDialog = new MessageDialog("There was an error connecting to your Adobe Revel account. Please try again.");
                await messageDialog.ShowAsync();
            }
        }
        private void ozAssetSource_LoadingMoreDataHandlerEvent()
        {
            backButton.IsEnabled = false;
            EnableSignoutButton(false);
            ShowProgressBar();
        }
        private void ozAssetSource_RecievingMoreDataHandlerEvent()
        {
            backButton.IsEnabled = true;
            EnableSignoutButton(true);
            HideProgressBar();
        }
        private void RevelAssetsGridViewItemClick(object sender, ItemClickEventArgs e)
        {
            // Without a network connection the click does nothing.
            if (ApplicationUtils.IsNetworkConnected(true))
            {
                ShowProgressBar();
                // Grid clicks, back and sign-out stay disabled until a handler below re-enables
                // them or the page navigates away.
                this.revelAssetsGridView.IsItemClickEnabled = false;
                this.backButton.IsEnabled = false;
                this.EnableSignoutButton(false);
                RevelAsset item = e.ClickedItem as RevelAsset;
                OzConnection ozComponent = OzConnection.GetInstance();
                // Added per click and removed first thing in LoadAssetInfoHandler, so it does not
                // pile up across clicks.
                ozComponent.LoadAssetInfoHandlerEvent += LoadAssetInfoHandler;
                OzConnection.GetInstance().LoadAssetInformation(selectedAlbum.CatalogId, item.AssetInfo.AssetId, "");
            }
        }
        private void NavigateToEditPage(string assetId, string imageFilePath, string ozFileType)
        {
            TrackingHelper.SaveCountFor(TrackingHelper.PSXOMNITURECOUNTTYPE.IMAGEOPENED);
            TrackingHelper.TrackCustomAppState("Revel", "ImageOpened");


            Window currentWindow = Window.Current;

            // The back stack is unwound to the frame's first page, so after the navigation below
            // EditPage sits directly above it.
            while ((currentWindow.Content as Frame).CanGoBack)
            {
                (currentWindow.Content as Frame).GoBack();
                currentWindow = Window.Current;
            }
         
            // -1 marks an orientation not read yet. The first attempt reads
            // develop.userOrientation as a number. GetNamedNumber throws for a string value such
            // as "3", which leaves -1, and the second attempt then parses it, giving 3. Without a
            // develop object either attempt yields 0, and if both fail -1 is passed on.
            double userOrientation = -1;
            try
            {
                userOrientation = assetPayload.GetObject().ContainsKey("develop") ? assetPayload.GetObject().GetNamedObject("develop").GetObject().GetNamedNumber("userOrientation") : 0;
            }
            catch (Exception) { }
            if (userOrientation == -1)
            {
                try
                {
                    userOrientation = double.Parse(assetPayload.GetObject().ContainsKey("develop") ? assetPayload.GetObject().GetNamedObject("develop").GetObject().GetNamedString("userOrientation") : "0");
                }
                catch (Exception) { }
            }
            // xmpLook and xmpBase come from develop when present, else null. Height and width are
            // read at the payload's top level and must exist, since GetNamedNumber throws on a
            // missing key.
            this.Frame.Navigate(typeof(EditPage), new EditPageInitializationParameter(assetId, SOURCE_TYPE.OZ, imageFilePath, assetPayload.GetObject().ContainsKey("develop") ? assetPayload.GetObject().GetNamedObject("develop").GetObject().GetNamedString("xmpLook") : null, assetPayload.GetObject().ContainsKey("develop") ? assetPayload.GetObject().GetNamedObject("develop").GetObject().GetNamedString("xmpBase") : null, assetPayload.GetObject().GetNamedNumber("height"), assetPayload.GetObject().GetNamedNumber("width"), userOrientation, latestRevisionHREF, ozFileType, masterImageHREF, selectedAlbum.OzAlbum.AlbumId));
        }

        private async void LoadAssetInfoHandler(string assetId, JsonObject linksInfo, JsonObject assetPayloadInfo, string imageFilePath)
        {
            HideProgressBar();
            OzConnection ozComponent = OzConnection.GetInstance();
            // Detached first so a later click subscribes afresh.
            ozComponent.LoadAssetInfoHandlerEvent -= LoadAssetInfoHandler;
            // Links this asset lacks stay null, not those of the asset opened before.
            latestRevisionHREF = null;
            masterImageHREF = null;
            // Links are looked up by relation key in linksInfo; a null linksInfo is treated like
            // one with no links.
            if (linksInfo != null && linksInfo.GetObject().ContainsKey("/rels/latest_revision"))
            {
                latestRevisionHREF = linksInfo.GetObject().GetNamedObject("/rels/latest_revision").GetNamedString("href");
            }
            assetPayload = assetPayloadInfo;
            StorageFile selectedStorageFile = null;
            string selectedFileType = null;


            // The master href is read before the file choice so the master branch below can
            // download from it.
            if (linksInfo != null && linksInfo.GetObject().ContainsKey("/rels/master"))
            {
                masterImageHREF = linksInfo.GetObject().GetNamedObject("/rels/master").GetNamedString("href");
            }
            // The 2048 DNG proxy is preferred over the master JPEG. The file name is built from
            // the asset id, e.g. asset "a1" gives "a1_2048.dng" or "a1_master.jpg". A download
            // starts only when that file is missing from the temporary folder.
            if (linksInfo != null && linksInfo.GetObject().ContainsKey("/rels/proxy_type/2048"))
            {
                string filName = assetId + "_2048.dng";
                selectedStorageFile = await ApplicationFileUtils.getStorageFileInStorageFolder(ApplicationData.Current.TemporaryFolder, filName);
                selectedFileType = AppConstants.FILE_TYPE_DNG;
                if (selectedStorageFile == null)
                {
                    ShowProgressBar();
                    string proxyLink = linksInfo.GetObject().GetNamedObject("/rels/proxy_type/2048").GetNamedString("href");
                    OzConnection innerOzComponent = OzConnection.GetInstance();
                    innerOzComponent.LoadAssetHandlerEvent += LoadAssetHandler;
                    // The download result arrives in LoadAssetHandler, which finishes the
                    // navigation.
                    OzConnection.GetInstance().LoadAsset(assetId, proxyLink, "2048.dng");
                }
            }
            else if (linksInfo != null && linksInfo.GetObject().ContainsKey("/rels/master"))
            {
                string filName = assetId + "_master.jpg";
                selectedStorageFile = await ApplicationFileUtils.getStorageFileInStorageFolder(ApplicationData.Current.TemporaryFolder, filName);
                selectedFileType = AppConstants.FILE_TYPE_JPEG;
                if (selectedStorageFile == null)
                {
                    ShowProgressBar();
                    OzConnection innerOzComponent = OzConnection.GetInstance();
                    innerOzComponent.LoadAssetHandlerEvent += LoadAssetHandler;
                    OzConnection.GetInstance().LoadAsset(assetId, masterImageHREF, "master.jpg");
                }
            }
            else if(linksInfo == null || (linksInfo.GetObject().ContainsKey("/rels/proxy_type/2048") || linksInfo.GetObject().ContainsKey("/rels/master")) ==false)
            {
                // Nothing to open, so the user is told and the controls disabled by the click are
                // turned back on.
                HideProgressBar();
                ApplicationNotifications.ShowSingleStringTextNotification("The image you have selected is not available at this time, please try again later");
                this.revelAssetsGridView.IsItemClickEnabled = true;
                this.backButton.IsEnabled = true;
                this.EnableSignoutButton(true);
            }
            // Null here means either a download is under way or there was no link; in the first
            // case only LoadAssetHandler navigates.
            if (selectedStorageFile != null)
            {
                NavigateToEditPage(assetId, selectedStorageFile.Path, selectedFileType);
            }
           
        }
        private void  EnableSignoutButton(bool value)
        {
            this.signOutButton.IsEnabled = value;
        }
        private async void LoadAssetHandler(string assetId, string imageFilePath)
        {
            // The callback's work goes through the captured window's dispatcher because it touches
            // controls and navigates.
            await window.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
             {
                 
                // The returned path's ending decides the file type. A non-null path with neither
                // ending matches no branch.
                if (imageFilePath != null && imageFilePath.EndsWith("_2048.dng"))
                {
                    OzConnection ozComponent = OzConnection.GetInstance();
                    ozComponent.LoadAssetHandlerEvent -= LoadAssetHandler;
                    NavigateToEditPage(assetId, imageFilePath, AppConstants.FILE_TYPE_DNG);
                }
                else if (imageFilePath != null && imageFilePath.EndsWith("master.jpg"))
                {
                    OzConnection ozComponent = OzConnection.GetInstance();
                    ozComponent.LoadAssetHandlerEvent -= LoadAssetHandler;
                    NavigateToEditPage(assetId, imageFilePath, AppConstants.FILE_TYPE_JPEG);
                }
                else if (imageFilePath == null)
                {
                    // A null path means the download produced no file: the handler detaches, the
                    // user is told and the controls are re-enabled.
                    OzConnection ozComponent = OzConnection.GetInstance();
                    ozComponent.LoadAssetHandlerEvent -= LoadAssetHandler;
                    ApplicationNotifications.ShowSingleStringTextNotification("The image you have selected is not available at this time, please try again later");
                    this.revelAssetsGridView.IsItemClickEnabled = true;
                    this.backButton.IsEnabled = true;
                    this.EnableSignoutButton(true);
                    HideProgressBar();
                }
            });
        }
        private void ShowProgressBar()
        {
            revelAssetPageProgressBar.Visibility = Visibility.Visible;
        }
        private void HideProgressBar()
        {
            revelAssetPageProgressBar.Visibility = Visibility.Collapsed;
        }
        private bool IsProgressVisible()
        {
            return (revelAssetPageProgressBar.Visibility == Visibility.Visible);
        }
        private void RevelSignOutHandler(object sender, RoutedEventArgs e)
        {
            // Logs out of the shared connection and, when a Revel page is current, unwinds the
            // frame to its first page as OnSizeChanged does.
            OzConnection.GetInstance().Logout();
            Window currentWindow = Window.Current;
            if ((currentWindow.Content as Frame).CurrentSourcePageType.Name == "RevelAlbumsPage" ||
                (currentWindow.Content as Frame).CurrentSourcePageType.Name == "RevelAssetsPage")
            {
                while ((currentWindow.Content as Frame).CanGoBack)
                {
                    (currentWindow.Content as Frame).GoBack();
                    // Window.Current is read again on each pass before the next check.
                    currentWindow = Window.Current;
                }
            }
        }
    }
}
