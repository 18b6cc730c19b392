/*
 * Shows the signed-in user's albums in a grid by chaining calls on the shared OzConnection.
 * LoadState asks for the catalog list, its handler picks a catalog and asks for that catalog's
 * album count, and the count handler binds an OzAlbumSource to the grid. Each handler unsubscribes
 * itself once it has its answer, and UI changes after a reply run through the dispatcher. A
 * failure at any step goes back a page and shows an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OzComponent;
using PSExpress.Common;
using PSExpress.Source;
using PSExpressUtilityComponent;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace PSExpress.Pages
{
    /// <summary>
    /// The albums of the signed-in user's catalog, a page at a time as the grid asks for them. An
    /// album opens its assets on RevelAssetsPage.
    /// </summary>
    public sealed partial class RevelAlbumsPage : LayoutAwarePage
    {
        /// <summary>
        /// Set once a catalog is chosen; the count handler compares against it to ignore counts for
        /// other catalogs.
        /// </summary>
        private string catalogId;

        public RevelAlbumsPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs on every navigation to this page, back included, so the catalog chain restarts each
        /// time. The greeting shows only when account info exists.
        /// </summary>
        protected override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {
            if (OzConnection.GetInstance().CurrentAccountInfo != null)
            {
                loggedInUserEMailTextBlock.Text = "Hello! " + OzConnection.GetInstance().CurrentAccountInfo.FullName;
                loggedInInformationGrid.Visibility = Visibility.Visible;
            }
            revelAlbumsPageProgressBar.Visibility = Visibility.Visible;
            // Subscribed before the request so the handler is in place when the list arrives.
            OzConnection.GetInstance().LoadCatalogListHandlerEvent += LoadCatalogListHandler;
            OzConnection.GetInstance().GetCatalogList();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Base runs first so SaveState is called, then pending image downloads are cancelled
            // so they don't continue after the page is left.
            OzConnection.GetInstance().cancelPendingImageDownloadOperations();
        }

        /// <summary>
        /// The user's own catalog is the first that is not of a shared kind (as the share dialog
        /// lists them); its album count bounds the grid's list.
        /// </summary>
        private async void LoadCatalogListHandler(IDictionary<string, OzCatalog> catalogInfo)
        {
            // Unsubscribed at once so this page reacts to only one catalog list.
            OzConnection.GetInstance().LoadCatalogListHandlerEvent -= LoadCatalogListHandler;
            // For example, catalogs of SubType tornado, null and grouppix yield the null one. A
            // null dictionary, or one holding only those two kinds, yields null and the error
            // path.
            OzCatalog catalog = catalogInfo == null ? null : catalogInfo.Values.FirstOrDefault(item => item != null && (item.SubType == null || (!item.SubType.Equals("tornado") && !item.SubType.Equals("grouppix"))));
            if (catalog == null)
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, ShowError);
                return;
            }
            OzConnection.GetInstance().CurrentCatalog = catalog;
            catalogId = catalog.CatalogId;
            OzConnection.GetInstance().LoadAlbumCountHandlerEvent += LoadAlbumCountHandler;
            OzConnection.GetInstance().LoadAlbumsCountInCatalog(catalogId);
        }

        private async void LoadAlbumCountHandler(string countedCatalogId, int albumCountInCatalog)
        {
            // A count for another catalog leaves the handler subscribed, so it keeps waiting for
            // this catalog's count.
            if (countedCatalogId != catalogId)
            {
                return;
            }
            OzConnection.GetInstance().LoadAlbumCountHandlerEvent -= LoadAlbumCountHandler;
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // The count and catalog ID size and address the source. Its events show the
                // progress bar while a page of albums loads and hide it when the data arrives.
                OzAlbumSource albumSource = new OzAlbumSource(albumCountInCatalog, catalogId);
                albumSource.LoadingMoreDataHandlerEvent += () => revelAlbumsPageProgressBar.Visibility = Visibility.Visible;
                albumSource.RecievingMoreDataHandlerEvent += () => revelAlbumsPageProgressBar.Visibility = Visibility.Collapsed;
                albumSource.OzAlbumSourceErrorHandlerEvent += ShowError;
                revelAlbumsPageProgressBar.Visibility = Visibility.Collapsed;
                revelAlbumsGridView.ItemsSource = albumSource;
            });
        }

        private async void ShowError()
        {
            // Goes back before the dialog is awaited.
            if (Frame.CanGoBack)
            {
                Frame.GoBack();
            }
            var messageDialog = new MessageDialog("There was an error connecting to your Adobe Revel account. Please try again.");
            await messageDialog.ShowAsync();
        }

        private void RevelAlbumsGridViewItemClick(object sender, ItemClickEventArgs e)
        {
            if (ApplicationUtils.IsNetworkConnected(true))
            {
                // Navigates only when the network check passes; a clicked item that is not a
                // RevelAlbum is passed as null.
                this.Frame.Navigate(typeof(RevelAssetsPage), e.ClickedItem as RevelAlbum);
            }
        }

        private void RevelSignOutHandler(object sender, RoutedEventArgs e)
        {
            OzConnection.GetInstance().Logout();
            // Pops the whole back stack, ending on the frame's first page.
            while (this.Frame.CanGoBack)
            {
                this.Frame.GoBack();
            }
        }
    }
}
