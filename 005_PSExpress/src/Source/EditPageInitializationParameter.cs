/*
 * Carries the details of one image to be edited, either as a remote asset or as a local
 * StorageFile. A remote asset is described by ids, a file path, two XMP strings, original size,
 * orientation, a revision link, a file type, a master image reference and an album id. Each
 * constructor fills a different set of properties and leaves the rest at their defaults: null for
 * strings and the file, 0 for the numbers. SourceType, which both constructors set, shows which
 * set applies.
 */
using System;
using Windows.ApplicationModel;
using Windows.Storage;

namespace PSExpress.Source
{
    public class EditPageInitializationParameter
    {
        /// <summary>
        /// Fills every remote-asset property but leaves ImageFile null.
        /// </summary>
        public EditPageInitializationParameter(String assetId, SOURCE_TYPE localSsourceType, String localAssetFilePath, String ozFileLooksXMP, String ozFileBaseXMP, double ozFileOriginalHeight,
                                                double ozFileOriginalWidth, double ozFileOrientation, String linkOfLatestRevision, String ozFileType,String masterImageHREF,String albumId)
        {
            SourceType = localSsourceType;
            AssetFilePath = localAssetFilePath;
            LinkOfLatestRevision = linkOfLatestRevision;
            OzAssetId = assetId;
            OzFileType = ozFileType;
            OzFileOriginalHeight = ozFileOriginalHeight;
            OzFileOriginalWidth = ozFileOriginalWidth;
            OzFileOrientation = ozFileOrientation;
            OzFileLooksXMP = ozFileLooksXMP;
            OzFileBaseXMP = ozFileBaseXMP;
            OzMasterImageHREF = masterImageHREF;
            OzAlbumId = albumId;
        }

        /// <summary>
        /// Sets only the source type and the file, so the remote-asset strings stay null and
        /// height, width and orientation stay 0.
        /// </summary>
        public EditPageInitializationParameter(SOURCE_TYPE localSsourceType, StorageFile localImageFile)
        {
            SourceType = localSsourceType;
            ImageFile = localImageFile;
        }

        public SOURCE_TYPE SourceType
        {
            get;
            set;
        }

        public string AssetFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by the two-argument constructor or by a caller assigning it later.
        /// </summary>
        public StorageFile ImageFile
        {
            get;
            set;
        }

        public string OzAssetId
        {
            get;
            set;
        }

        public string OzAlbumId
        {
            get;
            set;
        }

        public string LinkOfLatestRevision
        {
            get;
            set;
        }

        public string OzFileType
        {
            get;
            set;
        }



        public double OzFileOriginalHeight
        {
            get;
            set;
        }

        public double OzFileOriginalWidth
        {
            get;
            set;
        }

        public double OzFileOrientation
        {
            get;
            set;
        }

        public string OzFileLooksXMP
        {
            get;
            set;
        }

        public string OzFileBaseXMP
        {
            get;
            set;
        }

        public string OzMasterImageHREF
        {
            get;
            set;
        }
    }
}
