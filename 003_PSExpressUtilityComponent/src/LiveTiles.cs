/*
 * Copies an image, given by full path, into the app's local folder under the same file name, first
 * deleting any file already there with that name; being async void, callers cannot await it.
 */
using System;
using System.IO;
using Windows.Storage;
using Windows.UI.Notifications;

namespace PSExpressUtilityComponent
{
    public sealed class LiveTiles
    {
        public static async void UpdateLiveTiles(string inNewFileLocalPath)
        {
            //move the file to the local app storage folder
            ApplicationData appData = ApplicationData.Current;
            var localFolder = appData.LocalFolder;
            string fileName = Path.GetFileName(inNewFileLocalPath);

            var image = await StorageFile.GetFileFromPathAsync(inNewFileLocalPath);
            //if it exists, delete it

            bool exists = File.Exists(localFolder.Path + '\\'+fileName);

            // CopyAsync with no collision option fails when the name already exists, so the old
            // file is removed first.
            if (exists)
            {
                File.Delete(localFolder.Path + '\\' + fileName);
            }

            await image.CopyAsync(localFolder);
        }
    }
}
