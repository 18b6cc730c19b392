/*
 * Wraps one OzAlbum as a bindable item that shows an asset count and a thumbnail. It fills both
 * from values already on the album or from asynchronous requests to the shared OzConnection
 * instance. Each request subscribes a handler to a connection-wide event and then starts the load.
 * Every album instance listens on the same event, so each handler filters by album or asset id and
 * unsubscribes only once its own answer arrives. A thumbnail comes from the bundled preview image,
 * a cached "_2xThumbnail.jpg" in the temporary folder, or a download, in that order. Property
 * setters raise PropertyChanged so bound views update as results land.
 */
using OzComponent;
using PSExpressUtilityComponent;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.UI.Core;
using Windows.UI.Xaml;

namespace PSExpress.Pages
{
    public sealed class RevelAlbum : System.ComponentModel.INotifyPropertyChanged
    {

        private string mAlbumCount;
        private Visibility mAlbumCountVisibilty;
        private Visibility mProgressRingVisibilty;
        private Uri mBackgroundImage;
        /// <summary>
        /// Window.Current belongs to the calling thread, so the window is captured here to reach
        /// its dispatcher later from handlers that may run on another thread.
        /// </summary>
        private Window window;
        private int mThumbWidth;
        private int mThumbHeight;

        /// <summary>
        ///Constructor
        /// </summary>
        /// <param name="localOzAlbum">the album object of oz</param>
        /// <param name="localCatalogId">catalog id</param>
        /// <param name="localBackgroundImage">thumb asset image</param>
        public RevelAlbum(OzComponent.OzAlbum localOzAlbum, String localCatalogId, String localBackgroundImage)
        {
            this.AlbumName = localOzAlbum.AlbumName;
            this.OzAlbum = localOzAlbum;
            this.CatalogId = localCatalogId;
            this.window = Window.Current;

            // Default thumbnail size in pixels, replaced by the real image dimensions when a
            // cached thumbnail file is found.
            this.ThumbHeight = 144;
            this.ThumbWidth = 184;
            // Asset counts
            if (localOzAlbum.CountOfAssets > 0)
            {
                this.AlbumCount = localOzAlbum.CountOfAssets + "";
                // The backing field is set directly, skipping the notification, since nothing can
                // be subscribed to PropertyChanged while the constructor runs.
                this.mAlbumCountVisibilty = Visibility.Visible;

            }
            else
            {
                this.mAlbumCountVisibilty = Visibility.Collapsed;

                // A count of zero or less is treated as unknown, so the count stays hidden until
                // LoadAssetCountInAlbumHandler supplies it.
                LoadAlbumCountsInfo();
            }

            // The ring stays visible until some path assigns BackgroundImage; while a download is
            // pending only LoadAssetHandler clears it.
            this.ProgressRingVisibilty = Visibility.Visible;
            if (localOzAlbum != null && localOzAlbum.ThumbAssetId != null)
            {
                // With a known thumb asset id, the album info request is skipped and the thumbnail
                // is resolved straight away.
                checkForThumbFile(localOzAlbum.ThumbAssetId, localOzAlbum.ThumbAssetOzPath);
            }
            else
            {
                LoadAlbumThumbInfo();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string AlbumName { get; set; }

        public int ThumbWidth
        {
            get
            {
                return mThumbWidth;

            }
            set
            {
                mThumbWidth = value;
                this.NotifyPropertyChanged("ThumbWidth");
            }
        }
        public int ThumbHeight
        {
            get
            {
                return mThumbHeight;
            }
            set
            {
                mThumbHeight = value;
                this.NotifyPropertyChanged("ThumbHeight");
            }
        }
        public String AlbumCount
        {
            get
            {
                return mAlbumCount;
            }
            set
            {
                mAlbumCount = value;
                this.NotifyPropertyChanged("AlbumCount");
            }
        }
        public String CatalogId { get; set; }

        public Uri BackgroundImage
        {
            get
            {
                return mBackgroundImage;
            }
            set
            {
                mBackgroundImage = value;
                this.NotifyPropertyChanged("BackgroundImage");
            }
        }
        public OzComponent.OzAlbum OzAlbum { get; set; }
        public Visibility AlbumCountVisibilty
        {
            get
            {
                return mAlbumCountVisibilty;

            }

            set
            {
                mAlbumCountVisibilty = value;
                this.NotifyPropertyChanged("AlbumCountVisibilty");
            }
        }

        public Visibility ProgressRingVisibilty
        {
            get
            {
                return mProgressRingVisibilty;

            }

            set
            {
                mProgressRingVisibilty = value;
                this.NotifyPropertyChanged("ProgressRingVisibilty");
            }
        }

        public void LoadAlbumCountsInfo()
        {
            // Hook onto an event, remove it later on after invocation completes
            if (OzAlbum != null && OzAlbum.AlbumId.Contains("default"))
            {
                // Albums whose id contains "default" get a catalog-level count instead of an album
                // count, and both answers arrive on the same event.
                OzConnection.GetInstance().LoadAssetCountInAlbumHandlerEvent += LoadAssetCountInAlbumHandler;
                OzConnection.GetInstance().LoadCatalogAssetCountInformation(OzAlbum, CatalogId);
            }
            else
            {
                OzConnection.GetInstance().LoadAssetCountInAlbumHandlerEvent += LoadAssetCountInAlbumHandler;
                OzConnection.GetInstance().LoadAlbumCountInformation(OzAlbum, CatalogId);
            }


        }

        /// <summary>
        /// This function is a handler for the event fired by the OzConnection class on getting the asset count
        /// </summary>
        /// <param name="catalogId"> The catalog id</param>
        /// <param name="albumId">The album id</param>
        /// <param name="assetCountInAlbum">asset count for the particular album</param>
        private void LoadAssetCountInAlbumHandler(String catalogId, String albumId, int assetCountInAlbum)
        {
            // Making sure the callback is for the right object and event
            if (this.OzAlbum.AlbumId == albumId)
            {
                // Unsubscribing only on a match keeps the handler attached while counts for other
                // albums pass through the shared event.
                OzConnection.GetInstance().LoadAssetCountInAlbumHandlerEvent -= LoadAssetCountInAlbumHandler;
                this.AlbumCount = assetCountInAlbum + "";
                // Writing the count back to the album means a later RevelAlbum built from the same
                // object takes the constructor's direct path when the count is positive.
                this.OzAlbum.CountOfAssets = assetCountInAlbum;
                this.AlbumCountVisibilty = Visibility.Visible;
            }
        }
        /// <summary>
        /// This function creates a call to the EXpressService for obtaining
        /// the thumbnail information
        /// </summary>
        public void LoadAlbumThumbInfo()
        {

            OzConnection.GetInstance().LoadAlbumInfoHandlerEvent += LoadAlbumInfoHandler;
            OzConnection.GetInstance().LoadAlbumInformation(this.OzAlbum, this.CatalogId);
        }

        /// <summary>
        /// Event handler to invoke once th Information is recieved from Ozbox .
        /// Performs a callback to the UI to notify that the information has been updated
        /// </summary>
        /// <param name="localOzAlbum">OzAlbum object that is filleed completely</param>
        public void LoadAlbumInfoHandler(OzComponent.OzAlbum localOzAlbum)
        {
            // The event fires for every album's info load, so only the matching album id
            // unsubscribes and goes on to resolve the thumbnail.
            if (this.OzAlbum.AlbumId == localOzAlbum.AlbumId)
            {
                OzConnection.GetInstance().LoadAlbumInfoHandlerEvent -= LoadAlbumInfoHandler;
                checkForThumbFile(localOzAlbum.ThumbAssetId, localOzAlbum.ThumbAssetOzPath);
            }
        }

        /// <summary>
        /// Acts only when the given id equals the album's own thumb id. Otherwise it sets the
        /// preview image if the album has no thumb id at all, and in any other case leaves the ring
        /// showing. For id "abc" it looks for "abc_2xThumbnail.jpg" in the temporary folder.
        /// </summary>
        private async void checkForThumbFile(string thumbAssetId, string thumbOzPath)
        {
            if (this.OzAlbum.ThumbAssetId != null && this.OzAlbum.ThumbAssetId.Equals(thumbAssetId))
            {
                string thumbFilePath2x = thumbAssetId + "_2xThumbnail.jpg";

                // Check storage folder for 2x jpg first
                StorageFile file = await ApplicationFileUtils.getStorageFileInStorageFolder(ApplicationData.Current.TemporaryFolder, thumbFilePath2x);

                string thumbLocalPath = null;

                // An ms-appx path marks a preview album and takes priority over any cached file.
                if (thumbOzPath != null && thumbOzPath.StartsWith("ms-appx"))
                {
                    // Load preview album image. It will be replaced with oz multiple sizes thumb images, as soon as they arrive.
                    thumbLocalPath = "ms-appx:///Assets/Preview_album.png";

                }
                else if (file != null)
                {
                    // An image source reads the temporary folder through its app data URI, not a file path.
                    thumbLocalPath = "ms-appdata:///temp/" + file.Name;
                    ImageProperties props = await file.Properties.GetImagePropertiesAsync();

                    // The thumb size follows the cached image's pixel height and width.
                    ThumbHeight = (int)props.Height;
                    ThumbWidth = (int)props.Width;
                }
                if (thumbLocalPath == null)
                {
                    // With no local source, the 2x thumbnail is requested, and the ring stays
                    // visible until LoadAssetHandler sets the image.
                    OzConnection.GetInstance().LoadAssetHandlerEvent += LoadAssetHandler;
                    OzConnection.GetInstance().LoadAsset(thumbAssetId, thumbOzPath, "2xThumbnail.jpg");
                }
                else
                {
                    // Display the thumbnail automatically
                    this.BackgroundImage = new Uri(thumbLocalPath + "?Cache=" + DateTime.Now.Ticks);
                    this.ProgressRingVisibilty = Visibility.Collapsed;
                }
            }
            else
            {
                // A mismatched but non-null thumb id leaves the image unset.
                if (this.OzAlbum.ThumbAssetId == null)
                {
                    // Set preview albums thumb asset image
                    this.BackgroundImage = new Uri("ms-appx:///Assets/Preview_album.png?Cache=" + DateTime.Now.Ticks);
                    this.ProgressRingVisibilty = Visibility.Collapsed;

                }
            }
        }


        /// <summary>
        /// The debugger steps over this handler. It sees every downloaded asset but reacts only to
        /// this album's thumb id with a path ending in "_2xThumbnail.jpg" or starting with ms-appx,
        /// so other sizes of the same asset are ignored and the subscription stays.
        /// </summary>
        [DebuggerStepThrough]
        private async void LoadAssetHandler(String thumbAssetId, String thumbLocalPath)
        {

            if (this.OzAlbum.ThumbAssetId != null && this.OzAlbum.ThumbAssetId.Equals(thumbAssetId) &&
                    thumbLocalPath != null && (thumbLocalPath.EndsWith("_2xThumbnail.jpg") || thumbLocalPath.StartsWith("ms-appx")))
            {
                // Update asset thumb image
                await window.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        // Remove handler
                        OzConnection.GetInstance().LoadAssetHandlerEvent -= LoadAssetHandler;
                        // The handler is removed inside the dispatched call, so it stays
                        // subscribed until the UI thread runs this block.
                        if (thumbLocalPath != null && thumbLocalPath.StartsWith("ms-appx"))
                        {
                            thumbLocalPath = "ms-appx:///Assets/Preview_album.png";
                        }
                        else
                        {
                            thumbLocalPath = "ms-appdata:///temp/" + System.IO.Path.GetFileName(thumbLocalPath);
                        }
                        // Appending the current tick count makes each URI distinct, so assigning
                        // the same file again still changes the bound value.
                        this.BackgroundImage = new Uri(thumbLocalPath + "?Cache=" + DateTime.Now.Ticks);
                        this.ProgressRingVisibilty = Visibility.Collapsed;
                    });
            }

        }

        /// <summary>
        /// Names passed in must match the property names exactly, including the "Visibilty"
        /// spelling, or bindings won't update; the default empty name signals that all properties
        /// changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
