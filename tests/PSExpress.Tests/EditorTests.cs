/*
 * End-to-end tests of the photo editor. Each test writes a JPEG whose header states a chosen size,
 * opens it through the pictures tile, the camera tile or an open line, and then drives cropping,
 * corrections, looks, saving and sharing with input lines. Results are read from the editor's
 * printed text blocks, which give the image size, the crop box and the correction values. They are
 * also read from the catalog and photo lists that the test services return over HTTP. Shares to
 * the Oz service always choose combo box entry 60 through ShareToOz. Two tests end or suspend the
 * app during a share and check that the pending share queue in the data folder carries the share
 * through.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace PSExpress.Tests
{
    /// <summary>The editor (EditPage and the photo engine it drives), run from the app's start.</summary>
    public class EditorTests
    {
        /// <summary>A JPEG file whose header gives the size (the test picture's pixels, re-labelled).</summary>
        private static string Jpeg(int width, int height, string name = "photo")
        {
            // Clone leaves the shared TestHost.Picture bytes unchanged for other tests.
            byte[] image = (byte[])TestHost.Picture.Clone();
            // Finds the first 0xFF 0xC0 pair, the JPEG baseline start-of-frame marker. A two-byte
            // length and a one-byte precision follow it, so the big-endian height sits at +5 and
            // +6 and the width at +7 and +8. The range stops one byte early so that i + 1 stays in
            // bounds.
            int frame = Enumerable.Range(0, image.Length - 1).First(i => image[i] == 0xFF && image[i + 1] == 0xC0);
            // For example, 3000 is written as 0x0B then 0xB8. Only the low 16 bits of each size
            // fit.
            image[frame + 5] = (byte)(height >> 8);
            image[frame + 6] = (byte)height;
            image[frame + 7] = (byte)(width >> 8);
            image[frame + 8] = (byte)width;
            // A new folder for each picture lets the file keep a plain name such as photo.jpg,
            // which the editor text checks expect.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "psexpress-editor-" + Guid.NewGuid().ToString("N"))).FullName;
            string path = Path.Combine(folder, name + ".jpg");
            File.WriteAllBytes(path, image);
            return path;
        }

        /// <summary>Starts the app and opens the picture from the pictures library.</summary>
        private static AppProcess Edit(string photo)
        {
            var app = new AppProcess();
            app.Send("tap picturesTile");
            app.Send(photo);
            app.Shows("ImageText: TextBlock Visible \"" + Path.GetFileName(photo));
            return app;
        }

        private static readonly HttpClient client = new HttpClient();

        /// <summary>What the stand-in services the app runs against hold.</summary>
        private static JsonElement[] Get(string path)
        {
            // .Result blocks until the response arrives, because these tests are synchronous.
            return JsonSerializer.Deserialize<JsonElement[]>(client.GetStringAsync(TestHost.AppServices + path).Result);
        }

        private static JsonElement Catalog() { return Get("/oz-state")[0]; }

        private static string[] AssetsOf(string album)
        {
            // Single throws unless exactly one album has that name. The result holds the album's
            // asset IDs in the catalog's order.
            return Catalog().GetProperty("albums").EnumerateArray().Single(a => a.GetProperty("name").GetString() == album)
                .GetProperty("assets").EnumerateArray().Select(a => a.GetString()).ToArray();
        }

        /// <summary>Opens the dialog of a share to the Oz service (which signs in) and picks an album no other test reads; its name.</summary>
        private static string ShareToOz(AppProcess app)
        {
            app.Send("tap ShareToOzButton");
            // Waiting until the list starts with the library album means its entries have been
            // filled in.
            string shown = app.Shows("OzAlbumComboBox: ComboBox Visible items=[PSX's Library | ");
            string albums = shown.Split('\n').First(l => l.Contains("OzAlbumComboBox:"));
            // Skips past "items=[" and splits on the separator and the closing bracket. Element 60
            // is then the name of entry 60, the entry selected on the next line.
            string album = albums.Substring(albums.IndexOf("items=[") + 7).Split(new[] { " | ", "]" }, StringSplitOptions.None)[60];
            app.Send("select OzAlbumComboBox 60");
            return album;
        }

        [Fact]
        public void AnImageFromThePicturesLibraryOpensInTheEditor()
        {
            // 4000 × 3000 is 12 megapixels, well under the size limit.
            using (var app = Edit(Jpeg(4000, 3000)))
            {
                app.Shows("page: EditPage");
                app.Shows("\"photo.jpg 4000x3000, cropped to 4000x3000\"");
                // Opened without a crop, the crop box covers the whole image from 0,0.
                app.Shows("CropText: TextBlock Visible \"crop box 0,0 4000x3000\"");
            }
        }

        [Fact]
        public void APhotoFromTheCameraOpensInTheEditor()
        {
            using (var app = new AppProcess())
            {
                // The camera tile prints a prompt and then takes a file path as the photo taken.
                app.Send("tap cameraTile");
                app.Expect("camera: photo file:");
                app.Send(Jpeg(3000, 4000, "camera"));
                app.Shows("ImageText: TextBlock Visible \"camera.jpg 3000x4000");
            }
        }

        [Fact]
        public void OpenWithOnAnOpenEditorOpensTheNewImageInIt()
        {
            using (var app = Edit(Jpeg(4000, 3000)))
            {
                // An open line sent while the editor is open replaces the editor's image with the
                // new file.
                app.Send("open " + Jpeg(2000, 1000, "other"));
                app.Shows("ImageText: TextBlock Visible \"other.jpg 2000x1000");
                app.Send("tap backButton");
                app.Shows("page: MainPage");
            }
        }

        [Fact]
        public void AnImageOverFiftyMegapixelsIsRefusedAndOneOfFortyEightOpens()
        {
            using (var app = new AppProcess())
            {
                app.Send("tap picturesTile");
                // 8000 × 7000 is 56 megapixels, so a dialog refuses the image and the app stays on
                // the start page.
                app.Send(Jpeg(8000, 7000, "large"));
                app.Expect("dialog: This image is too large to edit");
                app.Shows("page: MainPage");
                app.Send("tap picturesTile");
                // 8000 × 6000 is 48 megapixels, and this image opens.
                app.Send(Jpeg(8000, 6000, "allowed"));
                app.Shows("ImageText: TextBlock Visible \"allowed.jpg 8000x6000");
            }
        }

        [Fact]
        public void ACropDragKeepsTheAspectRatioWhenFixedAndNotWhenUnconstrained()
        {
            using (var app = Edit(Jpeg(4000, 3000)))
            {
                // With index 1 the 4:3 ratio is fixed. One inward step takes 400 from the width
                // and 300 from the height, giving 3600x2700.
                app.Send("select CropConstraintComboBox 1");
                app.Send("tap CropDragInButton");
                app.Shows("\"crop box 0,0 3600x2700\"");
                // With index 2 the step takes 400 from both sides, so 3600x2700 becomes 3200x2300
                // and the ratio is lost.
                app.Send("select CropConstraintComboBox 2");
                app.Send("tap CropDragInButton");
                app.Shows("\"crop box 0,0 3200x2300\"");
                // Applying the crop changes only the reported cropped size. The image itself is
                // still 4000x3000.
                app.Send("tap ApplyCropButton");
                app.Shows("\"photo.jpg 4000x3000, cropped to 3200x2300\"");
            }
        }

        [Fact]
        public void AnInwardCropDragNeverTakesASideOfTheBoxToZero()
        {
            // 1000 × 500 gives a step of 100 pixels.
            using (var app = Edit(Jpeg(1000, 500)))
            {
                app.Send("select CropConstraintComboBox 2");
                app.Send("select CropHandleComboBox 0");
                for (int i = 0; i < 6; i++)
                {
                    app.Send("tap CropDragInButton");
                }
                // Four steps move the corner to 400,400 and leave 600x100. A fifth step would take
                // the height to 0, so the fifth and sixth steps leave the whole box as it was,
                // width included.
                app.Shows("\"crop box 400,400 600x100\"");
            }
        }

        [Fact]
        public void AFixedSizeBoxMovedPastTheLeftEdgeIsBroughtBackOntoTheImage()
        {
            using (var app = Edit(Jpeg(4000, 3000)))
            {
                // With the default settings the first step takes 400 from both sides of 4000x3000,
                // giving 3600x2600.
                app.Send("tap CropDragInButton");
                app.Shows("\"crop box 0,0 3600x2600\"");
                app.Send("select CropConstraintComboBox 0");
                // With constraint 0 the box keeps its size, so the drag moves the box instead of
                // resizing it.
                app.Send("select CropHandleComboBox 2");
                app.Send("tap CropDragOutButton");
                // Moved 400 left and 400 down onto the bottom edge, it comes back to the left edge.
                app.Shows("\"crop box 0,400 3600x2600\"");
            }
        }

        [Fact]
        public void ACropDragPastAnEdgeStopsAtItWhateverTheConstraintAndTheHandle()
        {
            using (var app = Edit(Jpeg(640, 480)))
            {
                // A step is 64 pixels across (48 down with the aspect ratio fixed).
                app.Send("tap CropDragOutButton");
                app.Send("tap CropDragOutButton");
                // Both outward steps from the full image leave it at 640x480, because a box
                // already at the edges does not grow.
                app.Shows("\"crop box 0,0 640x480\"");
                app.Send("select CropConstraintComboBox 1");
                app.Send("select CropHandleComboBox 0");
                app.Send("tap CropDragInButton");
                app.Send("tap CropDragOutButton");
                app.Send("tap CropDragOutButton");
                // With the ratio fixed, one inward step gives 576x432. The next two outward steps
                // stop at 640x480 and do not go past 0,0.
                app.Shows("\"crop box 0,0 640x480\"");
                app.Send("tap CropDragInButton");
                app.Send("select CropConstraintComboBox 0");
                app.Send("tap CropDragOutButton");
                // The fixed-size box, moved outward after one more inward step, stops at 0,0 and
                // keeps its 576x432.
                app.Shows("\"crop box 0,0 576x432\"");
                app.Send("select CropConstraintComboBox 2");
                app.Send("select CropHandleComboBox 1");
                app.Send("tap CropDragOutButton");
                app.Send("select CropConstraintComboBox 0");
                app.Send("select CropHandleComboBox 0");
                app.Send("tap CropDragInButton");
                app.Send("tap ApplyCropButton");
                app.Shows("\"photo.jpg 640x480, cropped to 640x432\"");
                // After the last moves the box is 640x432 at 0,48. At the full width it stays at x
                // 0, inside the image.
                app.Shows("\"crop box 0,48 640x432\"");
                // Steps of 64.5 pixels: a box ending on the edge is not rounded past it.
                app.Send("open " + Jpeg(645, 465, "odd"));
                // 645 across gives a step of 64.5.
                app.Shows("\"odd.jpg 645x465, cropped to 645x465\"");
                app.Send("select CropConstraintComboBox 2");
                app.Send("tap CropDragInButton");
                app.Send("tap CropDragInButton");
                app.Send("tap CropDragInButton");
                app.Send("tap ApplyCropButton");
                // Three unconstrained steps take 193.5 from each side: 645 − 193.5 = 451.5 and 465
                // − 193.5 = 271.5, shown as 451x271.
                app.Shows("\"odd.jpg 645x465, cropped to 451x271\"");
            }
        }

        [Fact]
        public void ACorrectionStepsItsSliderOnTheEngine()
        {
            using (var app = Edit(Jpeg(4000, 3000)))
            {
                // Index 1 is Contrast, the second value printed. Two steps up and one down leave
                // 10, so one step is 10.
                app.Send("select CorrectionComboBox 1");
                app.Send("tap CorrectionUpButton");
                app.Send("tap CorrectionUpButton");
                app.Send("tap CorrectionDownButton");
                app.Shows("\"Exposure 0, Contrast 10, Clarity 0, Vibrance 0, Denoise 0, look none\"");
            }
        }

        [Fact]
        public void LooksAndDenoiseStayLockedWhenTheStoreRefusesAndOpenOnceSignedIn()
        {
            using (var app = Edit(Jpeg(4000, 3000)))
            {
                // The store refuses the purchase, so the looks stay locked and a dialog says so.
                app.Send("tap LooksButton");
                app.Expect("store: purchase of AdobePSXLooks not made");
                app.Expect("dialog: Premium Looks are locked");
                // Index 4 is Denoise, the fifth value printed. Its step is refused as well, so
                // every value stays at 0 and no look is set.
                app.Send("select CorrectionComboBox 4");
                app.Send("tap CorrectionUpButton");
                app.Expect("store: purchase of AdobePSXDenoise not made");
                app.Shows("\"Exposure 0, Contrast 0, Clarity 0, Vibrance 0, Denoise 0, look none\"");

                // Opening the share dialog signs in. After that the same two taps succeed: the
                // look becomes Vivid and Denoise, still selected, goes to 10.
                ShareToOz(app);
                app.Send("tap CancelButton");
                app.Shows("OZDialog: OZDialog Collapsed");
                app.Send("tap LooksButton");
                app.Send("tap CorrectionUpButton");
                app.Shows("\"Exposure 0, Contrast 0, Clarity 0, Vibrance 0, Denoise 10, look Vivid\"");
            }
        }

        [Fact]
        public void SaveWritesTheEditedImageWhereTheUserPicks()
        {
            string photo = Jpeg(4000, 3000);
            // The copy is saved next to the photo, in the photo's own temporary folder.
            string target = Path.Combine(Path.GetDirectoryName(photo), "saved.jpg");
            using (var app = Edit(photo))
            {
                app.Send("tap SaveButton");
                // The save picker suggests a name and then takes the path sent next.
                app.Expect("save photo_edited as (.jpg):");
                app.Send(target);
                app.Expect("toast: Image saved");
            }
            // With no edits made, the saved file equals the source byte for byte.
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(target));
        }

        [Fact]
        public void AShareToTheOzServiceEndsInAnAssetWithTheCropAndCorrections()
        {
            string photo = Jpeg(4000, 3000);
            using (var app = Edit(photo))
            {
                // The fixed-ratio crop to 3600x2700 and the single exposure step are both checked
                // in the asset's second revision below.
                app.Send("select CropConstraintComboBox 1");
                app.Send("tap CropDragInButton");
                app.Send("tap ApplyCropButton");
                app.Send("tap CorrectionUpButton");
                app.Shows("cropped to 3600x2700");
                string album = ShareToOz(app);
                // Counted only after ShareToOz, whose dialog signs in.
                int before = AssetsOf(album).Length;
                app.Send("tap ShareButton");
                // If the wait fails, the app's output becomes the assertion message.
                Assert.True(TestHost.Eventually(() => AssetsOf(album).Length == before + 1), app.Output);

                // The new asset is the last one in the album.
                string id = AssetsOf(album).Last();
                JsonElement revisions = default(JsonElement);
                // The edit is a second revision, with its three renditions.
                Assert.True(TestHost.Eventually(() => (revisions = Catalog().GetProperty("assets").EnumerateArray().Single(a => a.GetProperty("id").GetString() == id)
                    .GetProperty("revisions")).GetArrayLength() == 2 && revisions[1].GetProperty("renditions").EnumerateObject().Count() == 3), app.Output);
                // Revision 0 is the original: its width is 4000, its master has the picture's byte
                // length and its SHA-256 matches the file on disk.
                Assert.Equal(4000, revisions[0].GetProperty("payload").GetProperty("width").GetInt32());
                Assert.Equal(TestHost.Picture.Length, revisions[0].GetProperty("master").GetInt32());
                Assert.Equal(Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(photo))).ToLowerInvariant(),
                    revisions[0].GetProperty("payload").GetProperty("importSource").GetProperty("sha256").GetString());
                JsonElement develop = revisions[1].GetProperty("payload").GetProperty("develop");
                Assert.Equal(3600, develop.GetProperty("croppedWidth").GetInt32());
                Assert.Equal(2700, develop.GetProperty("croppedHeight").GetInt32());
                // One exposure step of 10 appears in the XMP base as crs:Exposure="10".
                Assert.Contains("crs:Exposure=\"10\"", develop.GetProperty("xmpBase").GetString());
            }
        }

        [Fact]
        public void AShareToTheSocialNetworkSignsInAndPostsThePhoto()
        {
            // Counted before the share, because the services also keep photos posted by other
            // tests.
            int before = Get("/graph-photos").Length;
            using (var app = Edit(Jpeg(4000, 3000)))
            {
                app.Send("tap ShareToFacebookButton");
                app.Expect("toast: Uploading Image...");
                Assert.True(TestHost.Eventually(() => Get("/graph-photos").Length == before + 1), app.Output);
            }
            JsonElement photo = Get("/graph-photos").Last();
            // The posted photo has the same byte length as the picture, which is also the length
            // of the file that was opened.
            Assert.Equal(TestHost.Picture.Length, photo.GetProperty("bytes").GetInt32());
        }

        [Fact]
        public void AShareCutOffByTheAppsEndGoesOnFromItsLastStepOnTheNextStart()
        {
            // The engine hands on the file's bytes, so each upload of this photo is 8 MB long.
            string photo = Jpeg(3000, 2000);
            // Appends 8 << 20 = 8,388,608 zero bytes after the JPEG data.
            using (FileStream padding = File.Open(photo, FileMode.Append)) padding.Write(new byte[8 << 20]);
            Func<string[]> assets = () => Catalog().GetProperty("assets").EnumerateArray().Select(a => a.GetProperty("id").GetString()).ToArray();
            string[] before = assets();
            string album, dataFolder;
            using (var app = Edit(photo))
            {
                album = ShareToOz(app);
                app.Send("tap ShareButton");
                // The input ends once the new asset has a rendition: its creation is a step that finished.
                Assert.True(TestHost.Eventually(() => Catalog().GetProperty("assets").EnumerateArray().Any(a => !before.Contains(a.GetProperty("id").GetString())
                    && a.GetProperty("revisions")[0].GetProperty("renditions").EnumerateObject().Any())), app.Output);
                // The folder is kept so that a second process can take up the share that was cut
                // off.
                dataFolder = app.DataFolder;
            }
            // No input is sent to the second process, so it must finish the share on its own.
            using (var app = new AppProcess(dataFolder))
            {
                // The share is done when the new asset has its edit revision and is listed in the
                // chosen album.
                Assert.True(TestHost.Eventually(() => Catalog().GetProperty("assets").EnumerateArray().Any(a => !before.Contains(a.GetProperty("id").GetString())
                    && a.GetProperty("revisions").GetArrayLength() == 2 && AssetsOf(album).Contains(a.GetProperty("id").GetString()))), app.Output);
            }
            JsonElement shared = Catalog().GetProperty("assets").EnumerateArray().Single(a => !before.Contains(a.GetProperty("id").GetString()));
            // The master's size less the picture's size is exactly the padding, so the whole file
            // arrived.
            Assert.Equal(8 << 20, shared.GetProperty("revisions")[0].GetProperty("master").GetInt32() - TestHost.Picture.Length);
        }

        [Fact]
        public void AShareUnderWayAtSuspensionIsKeptAndEndsAfterTheResume()
        {
            using (var app = Edit(Jpeg(4000, 3000)))
            {
                string queue = Path.Combine(app.DataFolder, "LocalState", "PendingTasks_PSXShare.json");
                string album = ShareToOz(app);
                int before = AssetsOf(album).Length;
                app.Send("tap ShareButton");
                // The suspend follows the tap at once, so the share is still under way when it
                // comes.
                app.Send("suspend");
                // The check for a closing "]" waits until the file is written in full.
                Assert.True(TestHost.Eventually(() => File.Exists(queue) && File.ReadAllText(queue).EndsWith("]")));
                JsonElement kept = JsonDocument.Parse(File.ReadAllText(queue)).RootElement.EnumerateArray().Single();
                Assert.Equal("SOURCE_OZ", kept.GetProperty("mShareDestination").GetString());
                // The task ID begins each of the share's image file names, so the original is
                // named ID + "Original.jpg".
                string original = Path.Combine(app.DataFolder, "LocalState", "Share", "Images", kept.GetProperty("mTaskId").GetString() + "Original.jpg");
                app.Send("resume");
                // After the resume the asset arrives and the share's original image is deleted.
                Assert.True(TestHost.Eventually(() => AssetsOf(album).Length == before + 1 && !File.Exists(original)), app.Output);
                app.Send("suspend");
                // A second suspend writes the queue again, and now the queue is empty.
                Assert.True(TestHost.Eventually(() => File.ReadAllText(queue) == "[]"));
            }
        }
    }
}
