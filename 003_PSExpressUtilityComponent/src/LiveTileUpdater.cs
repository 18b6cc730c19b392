using System;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;
using Windows.Storage;

namespace PSExpressUtilityComponent
{
    /// <summary>
    /// Keeps up to TILE_IMAGE_COUNT image URIs under keys "1" to "5", oldest at "1", and shows them
    /// as a queue of tile images.
    /// </summary>
    public sealed class LiveTileUpdater
    {
        private static String LIVETILES_KEY = "LiveTilesPath";
        private static String LIVETILES_FOLDER = "LiveTiles";
        private static int TILE_IMAGE_COUNT = 5;

        /// <summary>
        /// Being async void, callers cannot await it, and every failure is swallowed by the empty
        /// catch.
        /// </summary>
        public async static void UpdateLiveTiles(String inNewFileLocalPath)
        {
            try
            {
                // Create file and its uri
                String toAddFilename = inNewFileLocalPath.Substring(inNewFileLocalPath.LastIndexOf("\\") + 1);
                // The image is copied into the local LiveTiles folder, where the tile reads it.
                String toAddUri = "ms-appdata:///local/" + LIVETILES_FOLDER + "/" + toAddFilename;
                StorageFolder tilesFolder = await ApplicationData.Current.LocalFolder.CreateFolderAsync(LIVETILES_FOLDER, CreationCollisionOption.OpenIfExists);
                StorageFile newFile = await StorageFile.GetFileFromPathAsync(inNewFileLocalPath);
                await newFile.CopyAsync(tilesFolder, toAddFilename, NameCollisionOption.ReplaceExisting);

                // Retrieve local settings container
                ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;

                ApplicationDataContainer pathsSetting;
                int numberOfTiles;

                // Add file to settings if it doesn't exist, delete oldest file and then add to settings otherwise
                if (!localSettings.Containers.ContainsKey(LIVETILES_KEY))
                {
                    pathsSetting = localSettings.CreateContainer(LIVETILES_KEY, ApplicationDataCreateDisposition.Always);
                    pathsSetting.Values["1"] = toAddUri;

                }
                else
                {
                    // Check if there are too many files that need to be deleted
                    pathsSetting = localSettings.Containers[LIVETILES_KEY];
                    numberOfTiles = pathsSetting.Values.Count;

                    // While fewer than five entries exist, the new one goes to the next key, for
                    // example key "3" when two are stored.
                    if (numberOfTiles < TILE_IMAGE_COUNT)
                    {
                        pathsSetting.Values[(numberOfTiles + 1).ToString()] = toAddUri;

                    }
                    else
                    {
                        // Delete oldest file
                        String fileToDeleteUri = pathsSetting.Values["1"].ToString();
                        // The stored URI ends in the file name, so text after the last slash names
                        // the file to delete.
                        String fileToDelete = fileToDeleteUri.Substring(fileToDeleteUri.LastIndexOf("/") + 1);
                        StorageFolder imageFolder = await ApplicationData.Current.LocalFolder.GetFolderAsync(LIVETILES_FOLDER);

                        // Delete file; one already gone still leaves its entry to be shifted out.
                        try
                        {
                            StorageFile imageFile = await imageFolder.GetFileAsync(fileToDelete);
                            await imageFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                        }
                        catch (System.IO.FileNotFoundException)
                        {
                        }

                        //Update configuration keeping track of the contents of the folder
                        for (int i = 1; i < TILE_IMAGE_COUNT; i++)
                        {
                            // Shifts every entry down one slot, so "2" becomes "1" and so on,
                            // leaving "5" free for the newest image.
                            pathsSetting.Values[i.ToString()] = pathsSetting.Values[(i + 1).ToString()];

                        }

                        pathsSetting.Values[TILE_IMAGE_COUNT.ToString()] = toAddUri;

                    }

                }

                // Create tile updater
                TileUpdater imageTileUpdater = TileUpdateManager.CreateTileUpdaterForApplication();
                // Old notifications are cleared so the queue shows only the current set of images.
                imageTileUpdater.Clear();
                // The queue lets the tile cycle through up to five notifications instead of
                // showing only the last one.
                imageTileUpdater.EnableNotificationQueue(true);
                numberOfTiles = pathsSetting.Values.Count;

                for (int i = 0; i < numberOfTiles; i++)
                {
                    // Get local settings for path
                    String imagePath = pathsSetting.Values[(i + 1).ToString()].ToString();

                    // Create notification to update tiles
                    var tileXml = "<tile> <visual version='2'> <binding template='TileWide310x150Image' fallback='TileWideImage'>";
                    // The path is inserted into the XML unescaped, so a quote or angle bracket in
                    // it makes LoadXml throw.
                    tileXml += " <image id='1' src='" + imagePath + "'/>";
                    tileXml += " </binding> <binding template='TileSquare150x150Image' fallback='TileSquareImage'>";
                    tileXml += " <image id='1' src='" + imagePath + "' />";
                    tileXml += "</binding></visual></tile>";

                    // Create notification
                    XmlDocument tileDoc = new XmlDocument();
                    tileDoc.LoadXml(tileXml);
                    TileNotification notification = new TileNotification(tileDoc);

                    // Update tile with new notification
                    imageTileUpdater.Update(notification);

                }
            }
            catch (Exception)
            {
            }
        }
    }
}
