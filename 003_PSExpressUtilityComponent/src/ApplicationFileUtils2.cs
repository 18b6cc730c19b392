/*
 * Looks up storage files by full path or by name within a folder, running each lookup on a
 * thread-pool task and handing it back as a WinRT async operation; any exception during lookup is
 * swallowed so callers get null instead of an error.
 */
using System;
using System.Threading.Tasks;
using Windows.Storage;

namespace PSExpressUtilityComponent
{
    public sealed class ApplicationFileUtils2
    {
        public static Windows.Foundation.IAsyncOperation<Windows.Storage.StorageFile> getStorageFileForPath(String filePath)
        {
            // Task.Run plus AsAsyncOperation turns the awaited lookup into an IAsyncOperation that
            // a WinRT caller can await.
            return Task.Run<Windows.Storage.StorageFile>(async () =>
            {
                Windows.Storage.StorageFile file = null;
                try
                {
                    file = await Windows.Storage.StorageFile.GetFileFromPathAsync(filePath);
                }
                catch (Exception ex) { }
                return file;
            }).AsAsyncOperation();
        }
        public static Windows.Foundation.IAsyncOperation<Windows.Storage.StorageFile> getStorageFileInStorageFolder(Windows.Storage.StorageFolder storageFolder, String fileName)
        {
            return Task.Run<Windows.Storage.StorageFile>(async () =>
            {
                Windows.Storage.StorageFile file = null;
                try
                {
                    file = await storageFolder.GetFileAsync(fileName);
                }
                catch (Exception ex) { }
                 return file;
            }).AsAsyncOperation();
        }
    }
}
