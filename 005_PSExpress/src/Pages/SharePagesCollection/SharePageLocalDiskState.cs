/*
 * Declares a callback taking a share id, a storage file and a suggested file name.
 */
using Windows.Storage;

namespace PSExpress.Pages.SharePagesCollection
{
    public delegate void LocalDiskSaveCompletionHander(string shareId, StorageFile storageFile, string suggestedFileName);
}
