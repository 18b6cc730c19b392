namespace PSExpress.Source
{
    public delegate void OzAlbumSourceErrorHandler();
    public delegate void RecievingMoreData();
    public delegate void LoadingMoreData();

    /// <summary>
    /// Where an album source reads its photos from.
    /// </summary>
    public enum SOURCE_TYPE
    {
        OZ,
        LOCAL,
        CAMERA,
    };
}
