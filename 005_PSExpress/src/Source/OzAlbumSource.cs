/*
 * Holds the albums of one catalog and fills itself page by page as a bound list asks for more
 * through ISupportIncrementalLoading. LoadMoreItemsAsync requests the page numbered lastPageLoaded
 * from the OzConnection singleton and subscribes LoadAlbumsListHandler. The handler unsubscribes,
 * drops a reply for any other page, appends albums not already held and moves on to the next page.
 * trackingRequests stops a page from being requested twice, and a failed reply lowers countOfItems
 * to the current count, which makes HasMoreItems false and ends loading.
 */
using PSExpress.Pages;
using PSExpressUtilityComponent;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.UI.Xaml.Data;

namespace PSExpress.Source
{
    public delegate void OzAlbumSourceErrorHandler();
    public delegate void LoadingMoreData();
    public delegate void RecievingMoreData();

    public class OzAlbumSource : ObservableCollection<RevelAlbum>, ISupportIncrementalLoading
    {
        public event LoadingMoreData LoadingMoreDataHandlerEvent;
        public event RecievingMoreData RecievingMoreDataHandlerEvent;
        public event OzAlbumSourceErrorHandler OzAlbumSourceErrorHandlerEvent;
        /// <summary>
        /// Keys of pages already requested: the catalog id followed by the page number, so catalog
        /// "cat" and page 2 give "cat2".
        /// </summary>
        private List<string> trackingRequests;
        string mCatalogId;
        int countOfItems;
        /// <summary>
        /// Next page to request; starts at 0 and grows only when a reply for that same page
        /// arrives.
        /// </summary>
        int lastPageLoaded;
        /// <summary>
        /// Set after a failed reply, so repeated failures on pages past the first show the
        /// notification only once until a page succeeds.
        /// </summary>
        bool isInError;


        public OzAlbumSource(int count,string catalogId)
        {

            mCatalogId = catalogId;
            countOfItems = count;
            this.trackingRequests = new List<string>();
            lastPageLoaded = 0;
        }

        public bool HasMoreItems
        {
            get { return this.Count < this.countOfItems; }
        }

        public IAsyncOperation<LoadMoreItemsResult> LoadMoreItemsAsync(uint count)
        {
            return Task.Delay(1).ContinueWith(task =>
            {
                // Calculate the total number of items to be added to the collection control, to avoid adding the items more than available and limit numbers per request.
                var startingIndex = this.Count;
                // For example, a request for 50 with countOfItems 120 and 100 albums held reports
                // 20.
                count = (uint)Math.Min(count, this.countOfItems - startingIndex);

                // A null catalog or a page already requested sends nothing, so repeated calls made
                // before a reply don't request the same page again.
                if (this.mCatalogId != null && !trackingRequests.Contains(mCatalogId+lastPageLoaded))
                {
                    int pageNo = lastPageLoaded;
                    this.trackingRequests.Add(mCatalogId + pageNo);
                    if (LoadingMoreDataHandlerEvent != null)
                    {
                        LoadingMoreDataHandlerEvent();
                    }
                    // The handler is attached before the request so the reply is caught, and it
                    // detaches itself on every reply.
                    OzComponent.OzConnection.GetInstance().LoadAlbumListHandlerEvent += LoadAlbumsListHandler;
                    OzComponent.OzConnection.GetInstance().LoadAlbumsInCatalog(this.mCatalogId, pageNo);
                }
                
                // The reported count is the clamped figure, not the number of albums added; albums
                // arrive later through the handler.
                return new LoadMoreItemsResult() { Count = count };
            }, TaskScheduler.FromCurrentSynchronizationContext()).AsAsyncOperation();
        }

        private void LoadAlbumsListHandler(IDictionary<string, OzComponent.OzAlbum> albumsInfo, int pageNo)
        {
            if (RecievingMoreDataHandlerEvent != null)
            {
                RecievingMoreDataHandlerEvent();
            }
            OzComponent.OzConnection.GetInstance().LoadAlbumListHandlerEvent -= LoadAlbumsListHandler;
            // A reply for another page is dropped after detaching; for example, pageNo 1 while
            // lastPageLoaded is 2.
            if (lastPageLoaded - pageNo != 0)
            {
                return;
            }
            // The page advances before the null check, so a failed page also counts as done.
            lastPageLoaded++;

            if (albumsInfo != null)
            {
                if (albumsInfo.Count() > 0)
                {
                    foreach (String name in albumsInfo.Keys)
                    {
                        OzComponent.OzAlbum element = albumsInfo[name];
                        // Skips an album the collection already holds, so overlapping pages don't
                        // add it twice.
                        if (!this.Any(album => album.OzAlbum.AlbumId == element.AlbumId))
                        {
                            RevelAlbum elementToInsert = new RevelAlbum(element, this.mCatalogId,null);
                            this.Add(elementToInsert);
                        }
                    }
                }
                isInError = false;
                return;
            }
            else
            {
                if (pageNo == 0)
                {
                    if (this.OzAlbumSourceErrorHandlerEvent != null)
                    {
                        OzAlbumSourceErrorHandlerEvent();
                    }
                }
                else
                {
                    if (!isInError)
                    {
                        ApplicationNotifications.ShowSingleStringTextNotification("There was an error fetching albums from your account. Please try again later.");
                        this.trackingRequests.Add(mCatalogId + pageNo);
                    }
                }
            }

            // Only failures reach this point; lowering the total to Count makes HasMoreItems
            // false.
            this.countOfItems = this.Count;
            isInError = true;
        }
    }
}
