/*
 * Stores, names, hashes and deletes JPEG share images kept under the app's local Share\Images
 * folder, keyed by a share id. A full path is the folder path, then the id, then a type suffix
 * ending in .jpg; the trailing underscore from GetUniqueShareId separates id from suffix.
 * getImagePathForUniqueId makes sure both folders exist before it returns the id prefix.
 * deleteImages removes every known type for one id, while deleteShareCharmImages schedules an
 * age-based sweep of the whole folder one second later through a dispatcher timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PSExpressUtilityComponent;
using Windows.Foundation;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Security.Cryptography.Core;
using Windows.Security.Cryptography;
using Windows.UI.Xaml;
using Windows.UI.Popups;

namespace PSExpressUtilityComponent
{
    public sealed class ShareHelper2
    {
        public static string GetUniqueShareId()
        {
            Guid guid = Guid.NewGuid();
            // The "N" format gives 32 hex digits with no hyphens, so a finished name looks like
            // the 32 digits, an underscore, then a suffix such as Edited.jpg.
            return guid.ToString("N") + "_";

        }

        public static string getPathForImage([In] String shareId, [In] String type)
        {
            // The path is only built as text here; nothing checks that the file or the folders
            // exist.
            string imagePath = ApplicationData.Current.LocalFolder.Path + @"\Share\Images\";
            // Matching is exact and case-sensitive; a null or unrecognized type appends nothing,
            // not even the share id, so "thumbnail" returns just the Images folder path ending in
            // a backslash.
            if (type != null && type.Equals("144h_Original"))
            {
                imagePath += shareId + "144h_Original.jpg";
            }
            else if (type != null && type.Equals("144h_Edited"))
            {
                imagePath += shareId + "144h_Edited.jpg";
            }
            else if (type != null && type.Equals("thumbnail2x_Original"))
            {
                imagePath += shareId + "thumbnail2x_Original.jpg";
            }
            else if (type != null && type.Equals("thumbnail2x_Edited"))
            {
                imagePath += shareId + "thumbnail2x_Edited.jpg";
            }
            else if (type != null && type.Equals("1440_Original"))
            {
                imagePath += shareId + "1440_Original.jpg";
            }
            else if (type != null && type.Equals("1440_Edited"))
            {
                imagePath += shareId + "1440_Edited.jpg";
            }
            else if (type != null && type.Equals("2048_Edited"))
            {
                imagePath += shareId + "2048_Edited.jpg";
            }
            else if (type != null && type.Equals("Original"))
            {
                imagePath += shareId + "Original.jpg";
            }
            else if (type != null && type.Equals("Edited"))
            {
                imagePath += shareId + "Edited.jpg";
            }
            else if (type != null && type.Equals("Full_Edited"))
            {
                imagePath += shareId + "Full_Edited.jpg";
            }
            return imagePath;
        }

        /// <summary>
        /// The image bytes are wrapped in a buffer, hashed with SHA-256, and the 32-byte digest is
        /// returned as a 64-character hex string.
        /// </summary>
        public static string calculateSHA([In, ReadOnlyArray] byte[] imageByteArray)
        {
            IBuffer iBuffer = CryptographicBuffer.CreateFromByteArray(imageByteArray);

            HashAlgorithmProvider hashAlgorithm = HashAlgorithmProvider.OpenAlgorithm("SHA256");
            IBuffer iHashed = hashAlgorithm.HashData(iBuffer);

            return CryptographicBuffer.EncodeToHexString(iHashed);
        }

        public static void deleteImages([In] String shareId)
        {
            // These are the same ten type names getPathForImage recognizes, so a new type added
            // there needs a line here. deleteImage is async void and is not awaited, so the
            // deletions overlap and this method returns before any of them finishes.
            deleteImage(getPathForImage(shareId, "144h_Original"));
            deleteImage(getPathForImage(shareId, "144h_Edited"));
            deleteImage(getPathForImage(shareId, "1440_Original"));
            deleteImage(getPathForImage(shareId, "1440_Edited"));
            deleteImage(getPathForImage(shareId, "thumbnail2x_Original"));
            deleteImage(getPathForImage(shareId, "thumbnail2x_Edited"));
            deleteImage(getPathForImage(shareId, "2048_Edited"));
            deleteImage(getPathForImage(shareId, "Original"));
            deleteImage(getPathForImage(shareId, "Edited"));
            deleteImage(getPathForImage(shareId, "Full_Edited"));
        }

        /*
         * Method will be called by the deleteImages method above
         */
        public static async void deleteImage([In] String imagePath)
        {
            // Any failure, including a file that was never written, is swallowed, so asking to
            // delete types that do not exist for this id does no harm.
            try
            {
                StorageFile editImage = await StorageFile.GetFileFromPathAsync(imagePath);
                await editImage.DeleteAsync();
            }
            catch (Exception exception)
            {

            }
        }

        public static IAsyncOperation<String> getImagePathForUniqueId([In] String shareId)
        {
            // The work runs as a Task and is wrapped as an IAsyncOperation, the async type a
            // Windows Runtime component can return to its callers.
            return Task.Run(async () =>
            {
                Windows.Storage.StorageFolder ownStorageFolderForShareCharm = null;
                Windows.Storage.StorageFolder subStorageFolderForShareCharm = null;

                try
                {
                    // GetFolderAsync throws when the folder is missing; the catch leaves the
                    // variable null, which triggers the creation step below.
                    ownStorageFolderForShareCharm = await ApplicationData.Current.LocalFolder.GetFolderAsync("Share");
                }
                catch (Exception exception)
                {
                }

                if (ownStorageFolderForShareCharm == null)
                {
                    // OpenIfExists means a folder created in the meantime by another call is
                    // opened rather than raising an error.
                    ownStorageFolderForShareCharm =
                                            await ApplicationData.Current.LocalFolder.CreateFolderAsync(
                                                "Share", CreationCollisionOption.OpenIfExists);
                }

                try
                {
                    subStorageFolderForShareCharm = await ownStorageFolderForShareCharm.GetFolderAsync("Images");

                }
                catch (Exception exception)
                {
                }

                if (subStorageFolderForShareCharm == null)
                {
                    subStorageFolderForShareCharm = await ownStorageFolderForShareCharm.CreateFolderAsync("Images",
                            CreationCollisionOption.OpenIfExists);
                }

                // Only the folder and id are joined; the caller must append a type suffix to get a
                // file name in the layout getPathForImage uses.
                return subStorageFolderForShareCharm.Path + @"\" + shareId;
            }).AsAsyncOperation();

        }

        // deletes old images from the Share-Charm directory shortly after being called
        public static void deleteShareCharmImages()
        {
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += deleteShareCharmImagesHandler;
            // The interval is 1000 milliseconds, so the sweep starts about one second after the
            // call.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Stopping the timer on the first tick makes the sweep run once instead of every second.
        /// </summary>
        private static async void deleteShareCharmImagesHandler(object sender, object e)
        {
            (sender as DispatcherTimer).Stop();

            Windows.Storage.StorageFolder ownStorageFolderForShareCharm = null;
            Windows.Storage.StorageFolder subStorageFolderForShareCharm = null;

            try
            {
                ownStorageFolderForShareCharm = await ApplicationData.Current.LocalFolder.GetFolderAsync("Share");
            }
            catch (Exception exception)
            {
            }

            if (ownStorageFolderForShareCharm == null)
            {
                ownStorageFolderForShareCharm =
                                        await ApplicationData.Current.LocalFolder.CreateFolderAsync(
                                            "Share", CreationCollisionOption.OpenIfExists);
            }

            try
            {
                subStorageFolderForShareCharm = await ownStorageFolderForShareCharm.GetFolderAsync("Images");

            }
            catch (Exception exception)
            {
            }

            if (subStorageFolderForShareCharm == null)
            {
                subStorageFolderForShareCharm = await ownStorageFolderForShareCharm.CreateFolderAsync("Images",
                        CreationCollisionOption.OpenIfExists);
            }

            // Every file in the folder is listed, whatever share id it belongs to.
            IReadOnlyList<StorageFile> storageFiles = await subStorageFolderForShareCharm.GetFilesAsync();

            foreach (StorageFile sf in storageFiles)
            {
                // The returned properties are discarded; the age test below uses the file's own
                // DateCreated.
                await sf.GetBasicPropertiesAsync();

                // Large edited exports go after seven days: a file ending 2048_Edited.jpg created
                // eight days ago is deleted, one created five days ago is kept.
                if (sf.DateCreated < DateTime.Now.AddDays(-7) && (sf.Path.EndsWith("2048_Edited.jpg") || sf.Path.EndsWith("Full_Edited.jpg")))
                {
                    await sf.DeleteAsync();
                }
                else if (sf.DateCreated < DateTime.Now.AddDays(-30) && sf.Path.EndsWith("Original.jpg"))
                {
                    await sf.DeleteAsync();
                }
            }

            return;
        }
    }
}
