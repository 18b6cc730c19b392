using System.Runtime.InteropServices;
using Windows.Foundation;

namespace OzComponent
{
    /// <summary>
    /// Defines the operations of OzConnection: account login, catalog, album and asset loading, and resource handling.
    /// </summary>
    [Windows.Foundation.Metadata.GuidAttribute(1680835632, 37877, 23451, 75, 84, 223, 82, 18, 46, 253, 119)]
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(OzComponent.OzConnection))]
    internal interface IOzConnectionClass
    {
        /// <summary>
        /// Create Oz Account
        /// </summary>
        void SignUp();
        /// <summary>
        /// Login to Oz account
        /// </summary>
        /// <param name="scope"></param>
        void Login([In] System.String scope);
        /// <summary>
        /// Log out from Oz
        /// </summary>
        void Logout();
        /// <summary>
        /// Check user logged into OZ account or not.
        /// </summary>
        /// <returns>bool returns whether the user logged into account or not.</returns>
        bool IsLoggedIn();
        /// <summary>
        /// Needed for raising login events from download page
        /// </summary>
        /// <param name="response"></param>
        [Windows.Foundation.Metadata.OverloadAttribute("LoadLoggedInUserInfo2")]
        void LoadLoggedInUserInfo([In] System.String response);
        /// <summary>
        /// Needed for raising login events from download page
        /// </summary>
        /// <param name="forceRefresh"></param>
        /// <param name="response"></param>
        [Windows.Foundation.Metadata.OverloadAttribute("LoadLoggedInUserInfo1")]
        void LoadLoggedInUserInfo([In] bool forceRefresh, [In] System.String response);
        /// <summary>
        /// Create Default Catalog
        /// </summary>
        void CreateDefaultCatalog();
        /// <summary>
        /// Get Catalog List
        /// </summary>
        void GetCatalogList();
        /// <summary>
        /// Load Album counts in Catalog
        /// </summary>
        /// <param name="catalogId"></param>
        void LoadAlbumsCountInCatalog([In] System.String catalogId);
        /// <summary>
        /// Load Albums in Catalog
        /// </summary>
        /// <param name="catalogId"></param>
        /// <param name="pageNo"></param>
        void LoadAlbumsInCatalog([In] System.String catalogId, [In] System.Int32 pageNo);
        /// <summary>
        /// Load Assets in Album
        /// </summary>
        /// <param name="catalogId"></param>
        /// <param name="albumId"></param>
        /// <param name="pageNo"></param>
        void LoadAssetsInAlbum([In] System.String catalogId, [In] System.String albumId, [In] System.Int32 pageNo);
        /// <summary>
        /// Load Asset information when a share is created with Photoshop Express component.
        /// </summary>
        /// <param name="catalogId"></param>
        /// <param name="assetId"></param>
        [Windows.Foundation.Metadata.OverloadAttribute("LoadAssetInformation1")]
        void LoadAssetInformation([In] System.String catalogId, [In] System.String assetId);
        /// <summary>
        /// To load asset information, if we dont have it yet. 
        /// </summary>
        /// <param name="catalogId"></param>
        /// <param name="assetId"></param>
        /// <param name="imageFilePath"></param>
        [Windows.Foundation.Metadata.OverloadAttribute("LoadAssetInformation2")]
        void LoadAssetInformation([In] System.String catalogId, [In] System.String assetId, [In] System.String imageFilePath);
        /// <summary>
        /// Load latest asset rendition.
        /// </summary>
        /// <param name="assetId">assetId for loading binary</param>
        /// <param name="assetRelativeUri">Relative Uri for current asset</param>
        /// <param name="renditionType">Rendition type to be loaded</param>
        void LoadAsset([In] System.String assetId, [In] System.String assetRelativeUri, [In] System.String renditionType);
        /// <summary>
        /// Release Oz Resources or Clear Oz SDK cache.
        /// </summary>
        /// <returns>Returns IAsyncOperation with bool value on success or failure.</returns>
        Windows.Foundation.IAsyncOperation<System.Boolean> ReleaseResources();
        /// <summary>
        /// Acquire Oz Resources or reloads SDK cache.
        /// </summary>
        /// <returns>Returns IAsyncOperation with bool value on success or failure.</returns>
        Windows.Foundation.IAsyncOperation<System.Boolean> AcquireResources();
        /// <summary>
        /// Dump Oz Database.
        /// </summary>
        /// <returns>Returns IAsyncOperation with bool value on success or failure.</returns>
        Windows.Foundation.IAsyncOperation<System.Boolean> DumpOzDatabase();
        /// <summary>
        /// Cancel or Cleanup operations created for image download before the component suspend.
        /// </summary>
        void cancelPendingImageDownloadOperations();
        /// <summary>
        /// Update service url when server is changed
        /// </summary>
        void UpdateServerUrls();
        /// <summary>
        /// Validate if current access token is not empty and refresh the token
        /// </summary>
        void ValidateAndRefreshCurrentAccessToken();
    }
}
