/*
 * Runs a sign-in and share dialog against the OzConnection singleton. Activate stores the share
 * properties and a close callback, shows the connecting state and starts a login. Control then
 * moves through event handlers, each attached just before its request and detached when it fires:
 * login, catalog list (creating a default catalog when none remains), album count, album pages,
 * and finally the share button. The share button adds catalog, album, user and time to the
 * properties and queues an upload task. CancelButton_Click is the common exit: it runs the
 * callback, detaches every handler and collapses the control.
 */
using OzComponent;
using PSExpress.Pages;
using static PSExpress.Pages.EditPage;
using PSExpress.Pages.ExsitingPage.UICode;
using PSExpress.Pages.SharePagesCollection;
using PSExpress.Source;
using PSExpressUtilityComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace PSExpress.Controls
{
    public sealed partial class OZDialog : UserControl
    {
        /// <summary>
        /// Holds the dictionary passed to Activate, read for SSO_SOURCE and SHARE_ID. The reference
        /// itself is kept, so the keys ShareButton_Click adds land in the caller's dictionary and
        /// travel with the queued task.
        /// </summary>
        private IDictionary<string, string> shareProperties;
        /// <summary>
        /// Runs on every close through CancelButton_Click, and directly from OzLogin when the user
        /// is already signed in and no SHARE_ID is given.
        /// </summary>
        private UICaller mUICaller;
        /// <summary>
        /// Holds the total reported by LoadAlbumCountHandler; LoadAlbumsListHandler keeps
        /// requesting pages until the album combo box holds at least this many items.
        /// </summary>
        private int albumCount;

        public OZDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must run before anything else, because it sets the fields that OzLogin and
        /// CancelButton_Click read. args must contain SSO_SOURCE, or the indexer throws
        /// KeyNotFoundException. The SizeChanged subscription is removed only in
        /// CancelButton_Click.
        /// </summary>
        public void Activate(IDictionary<string, string> args, UICaller UICallerFunc)
        {
            mUICaller = UICallerFunc;

            Window.Current.SizeChanged += OnWindowSizeChanged;

            shareProperties = args;

            ShowUpgradePanel(false);

            UIChangeWhileConnecting(true);
            OzLogin(shareProperties["SSO_SOURCE"]);
        }

        /// <summary>
        /// Only the snapped view state closes the dialog; every other resize is ignored.
        /// </summary>
        private void OnWindowSizeChanged(object sender, WindowSizeChangedEventArgs e)
        {
            if (ApplicationView.Value == ApplicationViewState.Snapped)
            {
                CloseDialog();
            }
        }

        /// <summary>
        /// The sender and arguments only fill the handler's signature; CancelButton_Click reads
        /// neither.
        /// </summary>
        private void CloseDialog()
        {
            CancelButton_Click(OzConnection.GetInstance(), new RoutedEventArgs());
        }

        public void OzLogin(string ssoSource)
        {

            // When not signed in, the result arrives later at LoggedInEventHandler.
            // "CreateAccount" starts a sign-up, and any other source is passed to Login.
            if (!OzConnection.GetInstance().IsLoggedIn())
            {

                // The logout handler stays attached until CancelButton_Click, because
                // LoggedInEventHandler detaches only itself.
                OzConnection.GetInstance().LoggedInHandlerEvent += LoggedInEventHandler;
                OzConnection.GetInstance().LogOutHandlerEvent += LogOutEventHandler;

                if (ssoSource == "CreateAccount")
                    OzConnection.GetInstance().SignUp();
                else
                    OzConnection.GetInstance().Login(ssoSource);                

            }
            else if (shareProperties.ContainsKey("SHARE_ID"))
            {
                // Already signed in, a share goes on to pick its catalog and album.
                ListCatalogs();
            }
            else
            {
                // On this path the callback runs directly, and visibility and the SizeChanged
                // subscription are left as they are.
                mUICaller();
            }

        }

        private void LogOutEventHandler()
        {
            // Null arguments are enough, since CancelButton_Click uses neither of them.
            CancelButton_Click(null, null);
        }

        private async void LoggedInEventHandler(string fullName)
        {
            // Detached first so that a later login event no longer reaches this handler.
            OzConnection.GetInstance().LoggedInHandlerEvent -= LoggedInEventHandler;
            UIChangeWhileConnecting(false);

            // A null name means the login failed and the dialog closes; signed in, a share goes on
            // to pick its catalog and album, and a sign-in closes the dialog.
            if (fullName == null)
            {
                MessageDialog msgbox = new MessageDialog("There was an error connecting to your Adobe ID account. Please try again.");
                // The await means the dialog closes only after the user dismisses the message.
                await msgbox.ShowAsync();
            }
            else if (shareProperties.ContainsKey("SHARE_ID"))
            {
                ListCatalogs();
                return;
            }

            // Reached both after the failure message and after a successful sign-in without
            // SHARE_ID.
            CancelButton_Click(OzConnection.GetInstance(), new RoutedEventArgs());

        }


        private async void LoadLoggedInUserInfoHandler(string fullName)
        {
            // Detaches itself, then closes the dialog in every case. Any non-null name, empty or
            // not, closes at once, while null first shows the error and awaits its dismissal.
            OzConnection.GetInstance().LoadLoggedInUserInfoHandlerEvent -= LoadLoggedInUserInfoHandler;


            if ((fullName != null) && (fullName.Length > 0))
            {                  
                CancelButton_Click(OzConnection.GetInstance(), new RoutedEventArgs());
            }
            else if ((fullName != null) && (fullName.Length == 0))
            {                
                CancelButton_Click(OzConnection.GetInstance(), new RoutedEventArgs());
            }
            else
            {
                MessageDialog msgbox = new MessageDialog("There was an error connecting to your Adobe ID account. Please try again.");
                await msgbox.ShowAsync();

                CancelButton_Click(OzConnection.GetInstance(), new RoutedEventArgs());
            }
        }



        private async void LoadCatalogListHandler(IDictionary<string /* catalogId */, OzCatalog> catalogInfo)
        {
            OzConnection.GetInstance().LoadCatalogListHandlerEvent -= LoadCatalogListHandler;

            // The combo boxes are changed through the control's dispatcher, so the update runs on
            // the UI thread.
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                // Clearing first keeps catalogs from an earlier listing, such as the one before a
                // default catalog was created, from appearing twice.
                OzCatalogComboBox.Items.Clear();
                if (catalogInfo != null)
                {
                    if (catalogInfo.Count() > 0)
                    {
                        foreach (var item in catalogInfo)
                        {
                            // Null entries are skipped, and so are catalogs whose subtype is
                            // "tornado" or "grouppix". A null subtype counts as an ordinary
                            // catalog. For example, three catalogs with one "grouppix" give two
                            // items.
                            if (item.Value != null && (item.Value.SubType == null || (!item.Value.SubType.Equals("tornado") && !item.Value.SubType.Equals("grouppix"))))
                            {
                                ComboBoxItem cmBoxItem = new ComboBoxItem();
                                cmBoxItem.Content = item.Value.CatalogName;
                                cmBoxItem.Tag = item.Value.CatalogId;
                                OzCatalogComboBox.Items.Add(cmBoxItem);
                            }
                        }
                        OzCatalogComboBox.SelectedIndex = 0;
                    }

                    // When nothing survives the filter, a default catalog is created; its
                    // completion handler lists the catalogs again and lands back here. The
                    // connecting state stays on throughout.
                    if (OzCatalogComboBox.Items.Count == 0)
                    {
                        OzConnection.GetInstance().CatalogCreatedHandlerEvent += OZDialog_CatalogCreatedHandlerEvent;
                        OzConnection.GetInstance().CreateDefaultCatalog();
                    }
                }
                else
                {
                    // When the list is null, the dialog collapses before the error message
                    // appears.
                    CancelButton_Click(OzConnection.GetInstance(), new RoutedEventArgs());
                    MessageDialog msgbox = new MessageDialog("There was an error connecting to your Adobe ID account. Please try again.");
                    await msgbox.ShowAsync();
                }
            });
        }

        // called when create new catalag is successful
        private void OZDialog_CatalogCreatedHandlerEvent()
        {
            // Detaches itself, so one creation triggers exactly one new listing.
            OzConnection.GetInstance().CatalogCreatedHandlerEvent -= OZDialog_CatalogCreatedHandlerEvent;

            ListCatalogs();
        }

        private void ListCatalogs()
        {
            // Attached for each listing, since LoadCatalogListHandler detaches itself on every call.
            UIChangeWhileConnecting(true);
            OzConnection.GetInstance().LoadCatalogListHandlerEvent += LoadCatalogListHandler;
            OzConnection.GetInstance().GetCatalogList();
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a network, nothing happens and the dialog stays open.
            if (ApplicationUtils.IsNetworkConnected(true))
            {
                try
                {
                    // Add throws ArgumentException if a key is already present, for example on a
                    // second share with the same dictionary. A missing selection in either combo
                    // box throws NullReferenceException.
                    shareProperties.Add("CATALOG_ID", (this.OzCatalogComboBox.SelectedItem as ComboBoxItem).Tag as string);
                    shareProperties.Add("ALBUM_ID", (this.OzAlbumComboBox.SelectedItem as ComboBoxItem).Tag as string);
                    // Stays null when CurrentAccountInfo is null, because of the ?. operator.
                    shareProperties.Add("USER_ID", OzConnection.GetInstance().CurrentAccountInfo?.AccountId);
                    // Uses the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss) in UTC.
                    shareProperties.Add("CHANGED_TIME", DateTimeOffset.UtcNow.ToString("s"));

                    TaskObject taskObject = new TaskObject();
                    // SHARE_ID must be present, since it becomes the task id.
                    taskObject.mTaskId = shareProperties["SHARE_ID"];
                    taskObject.mShareDestination = AppConstants.SOURCE_OZ;
                    taskObject.mDictionary = shareProperties;

                    TaskQueueManager.GetInstance().AddTaskRequest(taskObject, TaskType.PSXShare);
                    ApplicationNotifications.ShowSingleStringTextNotification("Uploading Image...");
                }
                catch(Exception err)
                {
                    // Rethrowing skips CancelButton_Click below, so a failed share leaves the
                    // dialog open.
                    throw err;
                }

                // Closes right after queuing; the upload itself is not awaited here.
                CancelButton_Click(sender, e);
            }
            
        }

        private void ComboBox_SelectionChanged_2(object sender, SelectionChangedEventArgs e)
        {
            

        }

        /// <summary>
        /// Reads the catalog id from the selected item's Tag. When the selection is null, for
        /// example after the items are cleared, the connecting state still turns on but no request
        /// is sent. Without a network, the dialog closes.
        /// </summary>
        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (ApplicationUtils.IsNetworkConnected(true))
            {
                UIChangeWhileConnecting(true);

                ComboBoxItem cmBox = (sender as ComboBox).SelectedItem as ComboBoxItem;
                if (cmBox != null)
                {

                    // The album count comes first, as on the albums page: LoadAlbumsListHandler
                    // asks for pages until that many albums are listed.
                    OzConnection.GetInstance().LoadAlbumCountHandlerEvent += LoadAlbumCountHandler;
                    OzConnection.GetInstance().LoadAlbumsCountInCatalog(cmBox.Tag as String);
                }
            }
            else
            {
                CancelButton_Click(OzConnection.GetInstance(), new RoutedEventArgs());
            }

        }

        private void LoadAlbumCountHandler(string catalogId, int albumCountInCatalog)
        {
            // Detached first so that one count request leads to exactly one page-0 request.
            OzConnection.GetInstance().LoadAlbumCountHandlerEvent -= LoadAlbumCountHandler;
            albumCount = albumCountInCatalog;
            // Attached for each page; LoadAlbumsListHandler detaches it again.
            OzConnection.GetInstance().LoadAlbumListHandlerEvent += LoadAlbumsListHandler;
            // Paging always starts at page 0, which makes LoadAlbumsListHandler clear the previous
            // album list.
            OzConnection.GetInstance().LoadAlbumsInCatalog(catalogId, 0);
        }

        /// <summary>
        /// Each page's albums are appended until the count is reached. For example, with albumCount
        /// 25 and pages of 10, pages 0, 1 and 2 give 10, 20 and 30 items, and loading stops after
        /// page 2. If the pages run out before reaching the count, the next empty page closes the
        /// dialog.
        /// </summary>
        private async void LoadAlbumsListHandler(IDictionary</*albumId*/string, OzAlbum> albumsInfo, int pageNo)
        {

            OzConnection.GetInstance().LoadAlbumListHandlerEvent -= LoadAlbumsListHandler;
            if (pageNo == 0)
            {
                OzAlbumComboBox.Items.Clear();
            }
            // A failed page reaches here empty, and a catalog always lists its default album, so
            // an empty page closes the dialog as a missing list does.
            if (albumsInfo != null && albumsInfo.Count() > 0)
            {
               
                foreach (var item in albumsInfo)
                {
                    ComboBoxItem cmBoxItem = new ComboBoxItem();
                    cmBoxItem.Content = item.Value.AlbumName;
                    cmBoxItem.Tag = item.Value.AlbumId;
                    OzAlbumComboBox.Items.Add(cmBoxItem);
                }
                if (OzAlbumComboBox.Items.Count < albumCount)
                {
                    OzConnection.GetInstance().LoadAlbumListHandlerEvent += LoadAlbumsListHandler;
                    // The next page uses the catalog selected now, not the one from the count
                    // request, so a selection change during paging moves later pages to the new
                    // catalog.
                    OzConnection.GetInstance().LoadAlbumsInCatalog((OzCatalogComboBox.SelectedItem as ComboBoxItem).Tag as String, pageNo + 1);
                    return;
                }
                // Selection and the share controls appear only after the last page, so Share stays
                // hidden while albums are loading.
                OzAlbumComboBox.SelectedIndex = 0;
                UIChangeWhileConnecting(false);
                
            }
            else
            {
                CancelButton_Click(OzConnection.GetInstance(), new RoutedEventArgs());
                MessageDialog msgbox = new MessageDialog("There was an error connecting to your Adobe ID account. Please try again.");
                await msgbox.ShowAsync();
            }
           
        }

        /// <summary>
        /// Ignores sender and e, so callers may pass null. Each detach pairs with an attach made
        /// elsewhere in this class.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The callback runs before the handlers are detached and the control is collapsed. A
            // sign-in or listing still under way then reaches the dialog no more.
            mUICaller();
            OzConnection.GetInstance().LogOutHandlerEvent -= LogOutEventHandler;
            OzConnection.GetInstance().LoggedInHandlerEvent -= LoggedInEventHandler;
            OzConnection.GetInstance().LoadCatalogListHandlerEvent -= LoadCatalogListHandler;
            OzConnection.GetInstance().CatalogCreatedHandlerEvent -= OZDialog_CatalogCreatedHandlerEvent;
            OzConnection.GetInstance().LoadAlbumCountHandlerEvent -= LoadAlbumCountHandler;
            OzConnection.GetInstance().LoadAlbumListHandlerEvent -= LoadAlbumsListHandler;
            Window.Current.SizeChanged -= OnWindowSizeChanged;

            Visibility = Visibility.Collapsed;
        }




        private async void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            // Records a tracking state, then opens the upgrade link in the system's handler; the
            // dialog stays open.
            PSExpress.Pages.TrackingHelper.TrackCustomAppState("Revel", "Upgrade Panel: Upgrade Clicked");

            Uri uri = new Uri("http://upgrade.example/go/psexpress_win8_subscribe_revel");

            await Windows.System.Launcher.LaunchUriAsync(uri);
        }

        /// <summary>
        /// True shows the panel and runs the connecting state, then hides the progress indicator
        /// and re-shows UpgradeButton. The order matters, because UIChangeWhileConnecting(true)
        /// collapses UpgradeButton.
        /// </summary>
        private void ShowUpgradePanel(bool IsUpgradePanelVisible)
        {
            if (IsUpgradePanelVisible)
            {
                // Upgrade Panel
                PSExpress.Pages.TrackingHelper.TrackCustomAppState("Revel", "Upload: Upload limit hit");

                this.UpgradePanel.Visibility = Windows.UI.Xaml.Visibility.Visible;

                UIChangeWhileConnecting(true);
                this.OzConnecting.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                this.UpgradeButton.Visibility = Windows.UI.Xaml.Visibility.Visible;
            }
            else
            {
                this.UpgradePanel.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                this.UpgradeButton.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            }

           
        }

        /// <summary>
        /// UpgradeButton is collapsed in both states, so any caller that wants it visible must set
        /// it after this call.
        /// </summary>
        private void UIChangeWhileConnecting(bool isConnecting)
        {
            if (isConnecting)
            {
                this.OzConnecting.Visibility = Windows.UI.Xaml.Visibility.Visible;
                this.ShareButton.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                this.OzAlbumComboBox.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                this.OzCatalogComboBox.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                this.UpgradeButton.Visibility = Windows.UI.Xaml.Visibility.Collapsed;

            }
            else
            {
                this.OzConnecting.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                this.ShareButton.Visibility = Windows.UI.Xaml.Visibility.Visible;
                this.OzAlbumComboBox.Visibility = Windows.UI.Xaml.Visibility.Visible;
                this.OzCatalogComboBox.Visibility = Windows.UI.Xaml.Visibility.Visible;
                this.UpgradeButton.Visibility = Windows.UI.Xaml.Visibility.Collapsed;

            }
        }

    }
}
