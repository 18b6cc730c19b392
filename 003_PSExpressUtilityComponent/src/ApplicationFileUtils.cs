/*
 * Looks up storage files and exposes the results as WinRT async operations. Each public method
 * hands off to a private Task-based helper. The helper catches any failure, writes it to the debug
 * output and returns null instead of throwing, so callers must check for null rather than catch
 * exceptions.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;


namespace PSExpressUtilityComponent
{
    public sealed class ApplicationFileUtils
    {
        public static IAsyncOperation<StorageFile> getStorageFileInStorageFolder(StorageFolder storageFolder, String fileName)
        {
            // AsAsyncOperation turns the Task into IAsyncOperation, because a public member of a
            // WinRT component cannot expose Task.
            return getStorageFileInStorageFolderTask(storageFolder, fileName).AsAsyncOperation();
        }

        private static async Task<StorageFile> getStorageFileInStorageFolderTask(StorageFolder storageFolder, String fileName)
        {
            StorageFile storageFile = null;
            try
            {
                // A missing file or an invalid name throws here, and the catch turns that into a
                // null result.
                storageFile = await storageFolder.GetFileAsync(fileName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("ApplicationFileUtils.getStorageFileInStorageFolder: exception: " + ex.Message);
            }
            return storageFile;
        }

        public static IAsyncOperation<StorageFile> getStorageFileForPath(String filePath)
        {
            return getStorageFileForPathTask(filePath).AsAsyncOperation();
        }

        private static async Task<StorageFile> getStorageFileForPathTask(String filePath)
        {
            StorageFile storageFile = null;

            try
            {
                // GetFileFromPathAsync needs a full path to a location the app can access; any
                // failure becomes null below.
                storageFile = await StorageFile.GetFileFromPathAsync(filePath);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("ApplicationFileUtils.getStorageFileForPath: exception: " + ex);
            }

            return storageFile;
        }
    }
}
