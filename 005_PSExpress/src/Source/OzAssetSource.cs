/*
 * Holds the assets of one album in a catalog and fills itself page by page for a bound list
 * through ISupportIncrementalLoading. LoadMoreItemsAsync asks the OzConnection singleton for the
 * page numbered lastPageLoaded and attaches LoadAssetsListHandler. The handler ignores replies for
 * other pages, detaches on the matching one, adds each asset not already held as a RevelAsset, and
 * advances the page. Requested pages are remembered in trackingRequests, and a failed reply lowers
 * countOfItems to the current count so HasMoreItems turns false.
 */
using PSExpress.Controls;
using PSExpressUtilityComponent;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Xaml.Data;

namespace PSExpress.Source
{
    public class OzAssetSource : ObservableCollection<Object>, ISupportIncrementalLoading
    {
        
        public delegate void RecievingMoreData();
        public delegate void OzAssetSourceErrorHandler();
        public delegate void LoadingMoreData();

        public event LoadingMoreData LoadingMoreDataHandlerEvent;
        public event RecievingMoreData RecievingMoreDataHandlerEvent;
        public event OzAssetSourceErrorHandler OzAssetSourceErrorHandlerEvent;
        /// <summary>
        /// Keys of requested pages: catalog id, album id and page number joined as text.
        /// </summary>
        private List<string> trackingRequests;
        private string mCatalogId;
        private string mAlbumId;
        private int countOfItems;
        private int lastPageLoaded;
        /// <summary>
        /// Stays true across failed replies, so the notification for a page past the first appears
        /// once until a page succeeds.
        /// </summary>
        private bool isInError;

        public OzAssetSource(int count, string catalogId, string albumId)
        {
            mCatalogId = catalogId;
            mAlbumId = albumId;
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
                // For example, count 30 with countOfItems 45 and 40 assets held reports 5.
                count = (uint)Math.Min(count, this.countOfItems - startingIndex);

                // A page already requested sends nothing, so calls made while its reply is pending
                // don't repeat the request.
                if (!trackingRequests.Contains(this.mCatalogId + this.mAlbumId + this.lastPageLoaded))
                {
                    int pageNo = this.lastPageLoaded;
                    this.trackingRequests.Add(this.mCatalogId + this.mAlbumId + pageNo);
                    if (this.LoadingMoreDataHandlerEvent != null)
                    {
                        this.LoadingMoreDataHandlerEvent();
                    }

                    // Attached before the request so the reply is not missed.
                    OzComponent.OzConnection.GetInstance().LoadAssetListHandlerEvent += LoadAssetsListHandler;
                    OzComponent.OzConnection.GetInstance().LoadAssetsInAlbum(this.mCatalogId, this.mAlbumId, pageNo);
                 }
               
                // The count reported is the clamped figure; assets are added later by the handler.
                return new LoadMoreItemsResult() { Count = count };
           }, TaskScheduler.FromCurrentSynchronizationContext()).AsAsyncOperation();
        }
        
                
        private void LoadAssetsListHandler(IDictionary<string, OzComponent.OzAsset> assetsInfo, int pageNo)
        {
            if (this.RecievingMoreDataHandlerEvent != null)
            {
                RecievingMoreDataHandlerEvent();
            }

            // The page check comes before detaching, so a reply for another page, such as pageNo 1
            // while lastPageLoaded is 2, leaves the handler attached and waiting for the matching
            // page.
            if (lastPageLoaded - pageNo != 0)
            {
                return;
            }
            OzComponent.OzConnection.GetInstance().LoadAssetListHandlerEvent -= LoadAssetsListHandler;
            lastPageLoaded++;


            // A null dictionary marks a failed reply; an empty one is a success that adds nothing
            // and clears the error flag.
            if (assetsInfo != null)
            {
                if (assetsInfo.Count() > 0)
                {
                    foreach (String name in assetsInfo.Keys)
                    {
                        OzComponent.OzAsset element = assetsInfo[name];
                        
                        // An asset the collection already holds is not added again.
                        if (!this.Any(asset => (asset as RevelAsset).AssetInfo.AssetId == element.AssetId))
                        {
                            this.Add(new RevelAsset(element));
                        }
                    }

                }
                isInError = false;
                return;
            }
            else
            {
                // A failure on the first page raises the error event, while later pages fall back
                // to a one-time notification.
                if (pageNo == 0)
                {
                    if (this.OzAssetSourceErrorHandlerEvent != null)
                    {
                        this.OzAssetSourceErrorHandlerEvent();
                    }
                }
                else
                {
                    if (!isInError)
                    {
                        ApplicationNotifications.ShowSingleStringTextNotification("There was an error fetching assets from your account. Please try again later.");
                        this.trackingRequests.Add(this.mCatalogId + this.mAlbumId + pageNo);
                    }
                }

            }
            // Reached only on failure; capping the total at Count stops further loading.
            this.countOfItems = this.Count;
            isInError = true;
        }
    }
}
