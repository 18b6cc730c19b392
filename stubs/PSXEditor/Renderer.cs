// Stand-in for the photo engine (a renderer) that the editor drives. It keeps the opened image's bytes
// and pixel size, the value of each adjustment, the crop, the orientation and the look, and gives the
// develop settings back as XMP text. It does no image processing: a render writes the image bytes it
// holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace PSXEditor.Render
{
    public sealed class Renderer
    {
        private readonly Dictionary<PSXEditType, double> adjustments = new Dictionary<PSXEditType, double>();
        private byte[] image;

        public uint ImageWidth { get; private set; }
        public uint ImageHeight { get; private set; }

        /// <summary>The part of the image kept, in image pixels; the whole image after a load.</summary>
        public Rect Crop { get; set; }

        /// <summary>The user orientation flags: 1 a quarter turn, 2 a half turn, 4 a mirror.</summary>
        public uint Orientation { get; set; }

        /// <summary>The look applied, or null.</summary>
        public string Look { get; set; }

        /// <summary>Reads the image and its size, with no adjustment, crop or look; false when it is neither JPEG nor PNG.</summary>
        public IAsyncOperation<bool> LoadImageAsync(StorageFile file)
        {
            return Task.Run(async () =>
            {
                ImageProperties size = await file.Properties.GetImagePropertiesAsync();
                if (size.Width == 0 || size.Height == 0) return false;
                image = File.ReadAllBytes(file.Path);
                ImageWidth = size.Width;
                ImageHeight = size.Height;
                Crop = new Rect(0, 0, size.Width, size.Height);
                adjustments.Clear();
                Orientation = 0;
                Look = null;
                return true;
            }).AsAsyncOperation();
        }

        public double GetAdjustment(PSXEditType type)
        {
            return adjustments.TryGetValue(type, out double value) ? value : 0;
        }

        public void SetAdjustment(PSXEditType type, double value)
        {
            adjustments[type] = value;
        }

        /// <summary>The adjustments as XMP develop settings, e.g. crs:Exposure="20".</summary>
        public string GetXmpBase()
        {
            return Xmp(string.Join(" ", adjustments.Select(a => "crs:" + a.Key + "=\"" + a.Value.ToString(CultureInfo.InvariantCulture) + "\"")));
        }

        /// <summary>The look as XMP, empty without one.</summary>
        public string GetXmpLook()
        {
            return Look == null ? "" : Xmp("crs:Look=\"" + Look + "\"");
        }

        /// <summary>Takes up the develop settings an image was saved with (the XMP texts above).</summary>
        public void ApplyXmp(string xmpBase, string xmpLook)
        {
            foreach (Match setting in Regex.Matches(xmpBase ?? "", "crs:(\\w+)=\"([-0-9.]+)\""))
                if (Enum.TryParse(setting.Groups[1].Value, out PSXEditType type))
                    adjustments[type] = double.Parse(setting.Groups[2].Value, CultureInfo.InvariantCulture);
            Match look = Regex.Match(xmpLook ?? "", "crs:Look=\"([^\"]*)\"");
            Look = look.Success ? look.Groups[1].Value : null;
        }

        /// <summary>Writes the image, edited or as opened (here: the bytes it holds).</summary>
        public IAsyncAction RenderToFileAsync(StorageFile target, bool edited)
        {
            return Task.Run(() => File.WriteAllBytes(target.Path, image)).AsAsyncAction();
        }

        private static string Xmp(string settings)
        {
            return "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
                + "<rdf:Description xmlns:crs=\"http://ns.adobe.com/camera-raw-settings/1.0/\" " + settings + "/></rdf:RDF></x:xmpmeta>";
        }
    }
}
