using WFM = global::Windows.Foundation.Metadata;
#pragma warning disable 169            // Disable "never used" warnings

namespace OzComponent
{
    /// <summary>
    /// Not activatable: callers reach it only through the static GetInstance declared on
    /// IOzConnectionStatic.
    /// </summary>
    [global::Windows.Foundation.Metadata.VersionAttribute(16777216U)]
    [global::Windows.Foundation.Metadata.StaticAttribute(typeof(global::OzComponent.IOzConnectionStatic), 16777216U)]
    public sealed class OzConnection : global::OzComponent.IOzConnectionClass
    {
        /// <summary>
        /// Entry point for callers; no public constructor is declared on this class.
        /// </summary>
        public static extern global::OzComponent.OzConnection GetInstance();
        public extern global::Windows.Foundation.IAsyncOperation<bool> AcquireResources();
        public extern void cancelPendingImageDownloadOperations();
        public extern void CreateDefaultCatalog();
        public extern global::Windows.Foundation.IAsyncOperation<bool> DumpOzDatabase();
        public extern void GetCatalogList();
        public extern bool IsLoggedIn();
        public extern void LoadAlbumsCountInCatalog([global::System.Runtime.InteropServices.In]string catalogId);
        public extern void LoadAlbumsInCatalog([global::System.Runtime.InteropServices.In]string catalogId, [global::System.Runtime.InteropServices.In]int pageNo);
        /// <summary>
        /// WinRT has no overloads by arity, so each variant is exported under a distinct name.
        /// </summary>
        [WFM.OverloadAttribute("LoadAssetInformation1")]
        public extern void LoadAssetInformation([global::System.Runtime.InteropServices.In]string catalogId, [global::System.Runtime.InteropServices.In]string assetId);
        /// <summary>
        /// Exported as LoadAssetInformation2; adds the local image path that LoadAssetInfoHandler
        /// passes back as filePath.
        /// </summary>
        [WFM.OverloadAttribute("LoadAssetInformation2")]
        public extern void LoadAssetInformation([global::System.Runtime.InteropServices.In]string catalogId, [global::System.Runtime.InteropServices.In]string assetId, [global::System.Runtime.InteropServices.In]string imageFilePath);
        public extern void LoadAssetsInAlbum([global::System.Runtime.InteropServices.In]string catalogId, [global::System.Runtime.InteropServices.In]string albumId, [global::System.Runtime.InteropServices.In]int pageNo);
        public extern void LoadAsset([global::System.Runtime.InteropServices.In]string assetId, [global::System.Runtime.InteropServices.In]string assetRelativeUri, [global::System.Runtime.InteropServices.In]string renditionType);
        /// <summary>
        /// Exported as LoadLoggedInUserInfo1; renaming either overload name breaks existing WinRT
        /// callers.
        /// </summary>
        [WFM.OverloadAttribute("LoadLoggedInUserInfo1")]
        public extern void LoadLoggedInUserInfo([global::System.Runtime.InteropServices.In]bool forceRefresh, [global::System.Runtime.InteropServices.In]string response);
        [WFM.OverloadAttribute("LoadLoggedInUserInfo2")]
        public extern void LoadLoggedInUserInfo([global::System.Runtime.InteropServices.In]string response);
        /// <summary>
        /// Most calls here return void, so their results arrive only through the handler delegates.
        /// </summary>
        public extern void Login([global::System.Runtime.InteropServices.In]string scope);
        public extern void Logout();
        public extern global::Windows.Foundation.IAsyncOperation<bool> ReleaseResources();
        public extern void SignUp();
        public extern void UpdateServerUrls();
        /// <summary>
        /// Returns nothing directly; the outcome comes back as the bool passed to
        /// ValidateAndRefreshCurrentAccessTokenHandler.
        /// </summary>
        public extern void ValidateAndRefreshCurrentAccessToken();
    }
}
