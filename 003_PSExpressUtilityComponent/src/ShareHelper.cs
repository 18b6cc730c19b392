using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage;
using Windows.Storage.Streams;

namespace PSExpressUtilityComponent
{
    public sealed class ShareHelper
    {
        
            /// <summary>
            /// Returns the SHA-256 of the bytes as a 64-character hex string, the form compared
            /// against the fixed hashes below.
            /// </summary>
            public static string calculateSHA([ReadOnlyArray] byte[] imageByteArray) {
                
                HashAlgorithmProvider algorithm = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Sha256);
                IBuffer buffer = CryptographicBuffer.CreateFromByteArray(imageByteArray);
                IBuffer hashed = algorithm.HashData(buffer);

                // A length other than the algorithm's hash length is treated as a failure, not
                // returned.
                if (hashed.Length != algorithm.HashLength)
                {
                    throw new System.InvalidOperationException("There was an error creating the hash");
                }
                return CryptographicBuffer.EncodeToHexString(hashed);
            }

            public static void deleteImages(string shareId)
            {

                // delete the 300 and  600 image
                ShareHelper.deleteImage(ShareHelper.getPathForImage(shareId, "300"));
                // Each share id has a 300 and a 600 variant in the temp folder, e.g. id "007" maps
                // to "register007_300.png" and "register007_600.png".
                ShareHelper.deleteImage(ShareHelper.getPathForImage(shareId, "600"));
            }

    /// <summary>
    /// Async void: deletion runs detached, so callers continue before the file is gone.
    /// </summary>
    public async static void deleteImage(string imagePath)
    {

        string temp = Path.GetTempPath() + imagePath;
            
        // The lookup is always in the temp folder; only the file name part of imagePath is used.
        StorageFolder storageFolder = await StorageFolder.GetFolderFromPathAsync(Path.GetTempPath());
        StorageFile fileToDelete = null;
        try
        {
            // A missing file leaves fileToDelete null, and the method just logs it.
            fileToDelete = await storageFolder.GetFileAsync(Path.GetFileName(imagePath));
        }
        catch (FileNotFoundException)
        {
        }
            if (fileToDelete != null)
            {
                DebugHelper.LogAMessage("deleting "+fileToDelete.Path);
                await fileToDelete.DeleteAsync();
            }
            else { DebugHelper.LogAMessage("couldnt find file " + temp); }

        }

/// <summary>
/// Scans the package Assets folder's top level for .png files named with the "register" prefix.
/// </summary>
public static void deleteShareCharmImages()
        {
            // get a list of all the files in the local storage area
            IReadOnlyList<StorageFile> localFiles = null;

            var queryOptions = new Windows.Storage.Search.QueryOptions();
            queryOptions.FileTypeFilter.Add(".png");
            queryOptions.FolderDepth = Windows.Storage.Search.FolderDepth.Shallow;


            StorageFolder localFolder = Windows.ApplicationModel.Package.Current.InstalledLocation;
            // .Result blocks the calling thread until each async call finishes.
            StorageFolder storageFolder = localFolder.GetFolderAsync("Assets").AsTask().Result;

            var query = storageFolder.CreateFileQueryWithOptions(queryOptions);
            localFiles = query.GetFilesAsync().AsTask().Result;

            foreach (var localFile in localFiles)
            {
                // if the file name has the word register at the start

                string fileName = localFile.Name;

                if (fileName.StartsWith("register") )
                {

                    //pad out the integers on the end of the file
                    // get the first x characters up to an underscore

                    var uniqueId = fileName.Split(new[] { '_' }).First();
                    // What remains after removing "register" must parse as an integer, or
                    // Int32.Parse throws and ends the scan.
                    uniqueId = uniqueId.Replace("register", "");

                    //format for integers and pad out the length for the appropriate amount
                    int intVersionUniqueID = Int32.Parse(uniqueId);

                    // Pads to three digits to match ids from GetUniqueShareId, e.g. 7 becomes
                    // "007".
                    String intVersionUniqueIDOutputStr = String.Format("{0:D3}", intVersionUniqueID);
                    uniqueId = localFile.Name.Replace(fileName, intVersionUniqueIDOutputStr);

                    // delete the 300 and  600 image
                    ShareHelper.deleteImages(uniqueId);

                    //get path and delete the temp file
                    var path = ShareHelper.getPathForImage(uniqueId, "300");
                    ShareHelper.deleteImage(path);
           
                }

            }

            // The second pass repeats the scan but keeps the id unpadded, so names written without
            // padding are matched too.
            var queryOptions2 = new Windows.Storage.Search.QueryOptions();
            queryOptions2.FileTypeFilter.Add(".png");
            queryOptions2.FolderDepth = Windows.Storage.Search.FolderDepth.Shallow;

            StorageFolder localFolder2 = Windows.ApplicationModel.Package.Current.InstalledLocation;
            StorageFolder storageFolder2 = localFolder2.GetFolderAsync("Assets").AsTask().Result;

            var query2 = storageFolder2.CreateFileQueryWithOptions(queryOptions2);
            localFiles = query2.GetFilesAsync().AsTask().Result;

            foreach (var localFile in localFiles)
            {
                string fileName = localFile.Name;

                if (fileName.StartsWith("register"))
                {

                    // get the first x characters up to an underscore

                    var uniqueId = fileName.Split(new[] { '_' }).First();
                    uniqueId = uniqueId.Replace("register", "");
                    // The whole string equals fileName, so uniqueId becomes the extracted id
                    // itself.
                    uniqueId = localFile.Name.Replace(fileName, uniqueId);

                 
                    // delete the 300 and  600 image
                    ShareHelper.deleteImages(uniqueId);

                    //get path and delete the temp file
                    var path = ShareHelper.getPathForImage(uniqueId, "300");
                    ShareHelper.deleteImage(path);

                }

            }

        }
       
    
/// <summary>
/// Wraps the task as an IAsyncOperation so Windows Runtime callers can await it.
/// </summary>
public static IAsyncOperation<string> getImagePathForUniqueId(string shareId)
        {
            return getImagePathForUniqueIdAsync(shareId).AsAsyncOperation();
        }

private async static Task<string> getImagePathForUniqueIdAsync(string shareId)
        {

            const string imageHashes300 = "FB56C16E8009FB3BD4E91CA6DD148D8A2C89C9B7B72C007A0937CCC95590421F";
            const string imageHashes600 = "630C4D4D59E32059CE88E743B1F8F5F8C1D79FAB1C4D72CB80E465D63165BABC";

            const string imageHashesDefault = "9E5AE77F23A7151F3115A364527077FA9DC935BA41B5B45C82C21CD42C94B0BE";

            //extract the image and measure the hash to see if it's the default or one of the cached ones
            Windows.Storage.StorageFolder tempFolder = Windows.Storage.ApplicationData.Current.TemporaryFolder;
            DebugHelper.LogAMessage(tempFolder.Path);

            // Throws if no temp file has this name; nothing here catches that.
            var file = await tempFolder.GetFileAsync(shareId);
            using var imageStream = await file.OpenReadAsync();

            // Reads the whole file into memory in one load before hashing.
            byte[] imageByteArray = new byte[imageStream.Size];
            var inStream = imageStream.GetInputStreamAt(0);
            using var reader = new DataReader(inStream);
            await reader.LoadAsync((uint)imageStream.Size);
            reader.ReadBytes(imageByteArray);
            var hash = ShareHelper.calculateSHA(imageByteArray);

            
                // Content matching the default hash keeps the temp path, with no copy.
                if (hash.Equals(imageHashesDefault, StringComparison.OrdinalIgnoreCase))
            {
                string tempPath = "ms-appdata:///temp/" + shareId;
                // path will be "ms-appdata:///temp/" for Callisto at all times
                return tempPath;
            }

            // Only for a hash match, an existing temp file and a finished copy into Assets is an
            // ms-appx path returned.
            if (hash.Equals(imageHashes300, StringComparison.OrdinalIgnoreCase))
            {
                //find the temp image and move it to local storage for use in a tile update
                string tempPath = Path.GetTempPath() + "register" + shareId + "_" + "300" + ".png";

                if (File.Exists(tempPath))
                {
                    StorageFolder storageFolder = await Windows.ApplicationModel.Package.Current.InstalledLocation.GetFolderAsync("Assets");
                    StorageFile sourceFile = await StorageFile.GetFileFromPathAsync(tempPath);

                    try
                    {
                        // A failed copy falls through to the plain temp URI below.
                        await sourceFile.CopyAsync(storageFolder, "register" + shareId + "_" + "300" + ".png", NameCollisionOption.ReplaceExisting);
                        return "ms-appx:///Assets/" + "register" + shareId + "_" + "300" + ".png";
                    }
                    catch
                    {                    }

                }

            }

            if (hash.Equals(imageHashes600, StringComparison.OrdinalIgnoreCase))
            {
                //find the temp image and move it to local storage for use in a tile update
                string tempPath = Path.GetTempPath() + "register" + shareId + "_" + "600" + ".png";
                if (File.Exists(tempPath))
                {

                    StorageFolder storageFolder = await Windows.ApplicationModel.Package.Current.InstalledLocation.GetFolderAsync("Assets");
                    StorageFile sourceFile = await StorageFile.GetFileFromPathAsync(tempPath);

                    try
                    {
                        await sourceFile.CopyAsync(storageFolder, "register" + shareId + "_"  + "600" + ".png", NameCollisionOption.ReplaceExisting);
                        return "ms-appx:///Assets/" + "register" + shareId + "_" + "600" + ".png";
                    }
                    catch (Exception e)                    {}

                }


            }

        // Fallback for unmatched hashes, or a matched hash with no temp file or a failed copy: the
        // plain temp URI.
        return "ms-appdata:///temp/" + shareId;
        }

        /// <summary>
        /// Returns the first free counter as three digits, e.g. with register000_300.png and
        /// register001_300.png present it gives "002". Only the 300 file is checked.
        /// </summary>
        public static String GetUniqueShareId()
        {
            int tempFileCounter = 0;


            // iterate through and find a unique temp file name
            while (File.Exists(getPathForImage(String.Format("{0:D3}", tempFileCounter), "300")))
            {
                // The in-loop test repeats the loop condition, so the loop stops at the same
                // counter either way.
                tempFileCounter++;
                if(!(File.Exists(getPathForImage(String.Format("{0:D3}", tempFileCounter), "300"))))
                {
                    break;
                }            
            }

            //format for integers and pad out the length for the appropriate amount
            // Counters of 1000 and up come out with more than three digits.
            return String.Format("{0:D3}", tempFileCounter);
        }

        /// <summary>
        /// Builds "&lt;temp path&gt;register&lt;shareId&gt;_&lt;type&gt;.png"; both strings are
        /// used unchecked.
        /// </summary>
        public static string getPathForImage(string shareId, string type)
        {
            return Path.GetTempPath() + "register" + shareId + "_" + type + ".png"; 

        }
    }
}
