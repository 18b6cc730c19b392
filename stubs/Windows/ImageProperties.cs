// Stand-in for the Windows Runtime host: a file's image properties, its pixel size read from the
// PNG or JPEG header.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.FileProperties;

namespace Windows.Storage
{
    public sealed partial class StorageFile
    {
        public StorageItemContentProperties Properties { get { return new StorageItemContentProperties(Path); } }
    }
}

namespace Windows.Storage.FileProperties
{
    public sealed class StorageItemContentProperties
    {
        private readonly string path;
        internal StorageItemContentProperties(string path) { this.path = path; }

        public IAsyncOperation<ImageProperties> GetImagePropertiesAsync()
        {
            return Task.Run(() => new ImageProperties(File.ReadAllBytes(path))).AsAsyncOperation();
        }
    }

    /// <summary>Width and height in pixels; 0 for a file that is neither PNG nor JPEG.</summary>
    public sealed class ImageProperties
    {
        /// <summary>
        /// Only PNG and JPEG headers are read here, while the host also gives the size of other
        /// formats such as GIF and BMP.
        /// </summary>
        internal ImageProperties(byte[] image)
        {
            if (image.Length > 24 && image[0] == 0x89 && image[1] == 'P')
            {
                Width = (uint)(image[16] << 24 | image[17] << 16 | image[18] << 8 | image[19]);
                Height = (uint)(image[20] << 24 | image[21] << 16 | image[22] << 8 | image[23]);
                return;
            }
            for (int i = 2; image.Length > 3 && image[0] == 0xFF && image[1] == 0xD8 && i + 9 < image.Length;)
            {
                int marker = image[i + 1], length = image[i + 2] << 8 | image[i + 3];
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    Height = (uint)(image[i + 5] << 8 | image[i + 6]);
                    Width = (uint)(image[i + 7] << 8 | image[i + 8]);
                    return;
                }
                i += 2 + length;
            }
        }

        public uint Width { get; private set; }
        public uint Height { get; private set; }
    }
}
