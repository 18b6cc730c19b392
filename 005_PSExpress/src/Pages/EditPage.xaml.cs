using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FBComponent;
using PSExpress.Common;
using PSExpress.ExtendedClasses;
using PSExpress.Pages.SharePagesCollection;
using PSExpress.Source;
using PSExpressUtilityComponent;
using PSXEditor;
using PSXEditor.Render;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;

namespace PSExpress.Pages
{
    /// <summary>
    /// Callback run when an animation ends, receiving the edit image's resulting transform.
    /// </summary>
    public delegate void AnimationCompletionHandler(CompositeTransform newEditImageCompositeTransform);

    public enum HandleDragged
    {
        HandleNone,
        HandleTopLeft,
        HandleTopRight,
        HandleBottomLeft,
        HandleBottomRight
    }

    /// <summary>
    /// How a crop box drag may change the box.
    /// </summary>
    public enum CropBoxManipulationConstraint
    {
        FixedSize,
        AspectRatioFixed,
        None
    }

    /// <summary>
    /// The editor: it opens the image its navigation parameter names, or a new one handed to it, and
    /// has the photo engine crop it, correct it, save it and render it for a share to the Oz service
    /// or the social network.
    /// </summary>
    public sealed partial class EditPage : LayoutAwarePage
    {
        /// <summary>
        /// Called back with the outcome of an in-app purchase of the product.
        /// </summary>
        public delegate void InAppCaller(InAppError error, object sender, string productId);

        public enum InAppError
        {
            InAppError_OK,
            InAppError_Failed,
            InAppError_Cancelled
        }

        private const string PremiumLook = "Vivid";

        // The files a share to the Oz service reads: the image as opened and as edited.
        private static readonly string[] OzShareImages = { "Original", "144h_Original", "1440_Original", "thumbnail2x_Original", "144h_Edited", "1440_Edited", "thumbnail2x_Edited" };

        private readonly Renderer renderer = new Renderer();
        private readonly List<CorrectionSlider> sliders = new List<CorrectionSlider>();
        private StorageFile imageFile;
        private EditPageInitializationParameter ozAsset;
        private CropData cropData;

        public EditPage()
        {
            this.InitializeComponent();
            foreach (PSXEditType type in Enum.GetValues(typeof(PSXEditType)))
            {
                CorrectionSlider slider = new CorrectionSlider(type) { Name = type + "Slider", Minimum = type == PSXEditType.Denoise ? 0 : -100, Maximum = 100 };
                sliders.Add(slider);
                CorrectionsPanel.Children.Add(slider);
            }
            CropConstraintComboBox.SelectedIndex = (int)CropBoxManipulationConstraint.None;
            CropHandleComboBox.SelectedIndex = (int)HandleDragged.HandleBottomRight - 1;
            CorrectionComboBox.SelectedIndex = 0;
        }

        protected override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {
            EditPageInitializationParameter parameter = navigationParameter as EditPageInitializationParameter;
            if (parameter != null && parameter.ImageFile != null)
            {
                this.OpenNewImageWithIn(parameter.ImageFile);
            }
            else if (parameter != null && parameter.SourceType == SOURCE_TYPE.OZ)
            {
                OpenOzAsset(parameter);
            }
        }

        public void OpenNewImageWithIn(StorageFile newFile)
        {
            OpenImage(newFile, null);
        }

        private async void OpenOzAsset(EditPageInitializationParameter parameter)
        {
            try
            {
                OpenImage(await StorageFile.GetFileFromPathAsync(parameter.AssetFilePath), parameter);
            }
            catch (Exception)
            {
                await new MessageDialog("The image could not be opened.").ShowAsync();
                GoBack(this, null);
            }
        }

        /// <summary>
        /// Hands the image to the engine, unless it is over the pixel limit or not an image: then the
        /// editor says so and keeps the image it shows, or goes back when it shows none.
        /// </summary>
        private async void OpenImage(StorageFile file, EditPageInitializationParameter fromOz)
        {
            ImageProperties size = await file.Properties.GetImagePropertiesAsync();
            bool tooLarge = (ulong)size.Width * size.Height > AppConstants.MAXEDITIMAGESIZE;
            if (tooLarge || !await renderer.LoadImageAsync(file))
            {
                await new MessageDialog(tooLarge ? "This image is too large to edit: an image may have at most 50 megapixels." : "The image could not be opened.").ShowAsync();
                if (imageFile == null)
                {
                    GoBack(this, null);
                }
                return;
            }
            imageFile = file;
            ozAsset = fromOz;
            if (fromOz != null)
            {
                renderer.Orientation = fromOz.OzFileOrientation > 0 ? (uint)fromOz.OzFileOrientation : 0;
                renderer.ApplyXmp(fromOz.OzFileBaseXMP, fromOz.OzFileLooksXMP);
            }
            foreach (CorrectionSlider slider in sliders)
            {
                slider.Value = renderer.GetAdjustment(slider.GetCorrectionType());
            }

            // The engine's preview fits the screen; CropData places it on the canvas at its own scale,
            // with the crop box round the whole image.
            Rect screen = Window.Current.Bounds;
            double fit = Math.Min(1, Math.Min(screen.Width / renderer.ImageWidth, screen.Height / renderer.ImageHeight));
            double width = renderer.ImageWidth * fit, height = renderer.ImageHeight * fit;
            cropData = new CropData(screen.Height, screen.Width, height, width);
            cropData.ReInitializeCropData(new Point(width / 2, height / 2), height, width, renderer.Orientation, 0);
            ShowState();
        }

        private void ShowState()
        {
            Rect box = CropBoxInPixels(), crop = renderer.Crop;
            ImageText.Text = imageFile.Name + " " + renderer.ImageWidth + "x" + renderer.ImageHeight + ", cropped to " + crop.Width + "x" + crop.Height;
            CropText.Text = "crop box " + box.X + "," + box.Y + " " + box.Width + "x" + box.Height;
            DevelopText.Text = string.Join(", ", sliders.Select(s => s.GetCorrectionType() + " " + s.Value)) + ", look " + (renderer.Look ?? "none");
        }

        /// <summary>
        /// The crop box on the canvas, in pixels of the image as shown (turned by its orientation).
        /// </summary>
        private Rect CropBoxInPixels()
        {
            double top, left, bottom, right;
            cropData.GetCropHandles(out top, out left, out bottom, out right);
            Point shown = cropData.GetDisplayImageSize();
            double scale = cropData.GetScale(), pixels = renderer.ImageWidth / shown.X / scale;
            if (Math.Abs(cropData.GetOrientationAngle()) == 90)
            {
                shown = new Point(shown.Y, shown.X);
            }
            Rect screen = Window.Current.Bounds;
            double x = (screen.Width - shown.X * scale) / 2, y = (screen.Height - shown.Y * scale) / 2;
            // Adding 0 turns a rounded -0 into 0.
            Func<double, double> inPixels = length => Math.Round(length * pixels) + 0.0;
            // The sides are rounded, not the size, so a box within the image stays within it.
            return new Rect(inPixels(left - x), inPixels(top - y), inPixels(right - x) - inPixels(left - x), inPixels(bottom - y) - inPixels(top - y));
        }

        private void CropDragIn_Click(object sender, RoutedEventArgs e)
        {
            DragCropHandle(-1);
        }

        private void CropDragOut_Click(object sender, RoutedEventArgs e)
        {
            DragCropHandle(1);
        }

        /// <summary>
        /// A drag of the chosen handle a tenth of the image's width to each side, outward or inward:
        /// it moves the box when its size is fixed, moves the corner along the box's diagonal when
        /// its aspect ratio is, and moves the corner freely otherwise; CropData then brings the box
        /// back onto the image. An inward drag never takes a side of the box to zero.
        /// </summary>
        private void DragCropHandle(int outward)
        {
            if (cropData == null)
            {
                return;
            }
            HandleDragged handle = (HandleDragged)(CropHandleComboBox.SelectedIndex + 1);
            CropBoxManipulationConstraint constraint = (CropBoxManipulationConstraint)CropConstraintComboBox.SelectedIndex;
            bool left = handle == HandleDragged.HandleTopLeft || handle == HandleDragged.HandleBottomLeft;
            bool top = handle == HandleDragged.HandleTopLeft || handle == HandleDragged.HandleTopRight;
            double step = outward * cropData.GetDisplayImageSize().X * cropData.GetScale() / 10;
            double dx = left ? -step : step, dy = top ? -step : step;
            if (constraint == CropBoxManipulationConstraint.AspectRatioFixed)
            {
                dy = dy * cropData.GetCropRectHeight() / cropData.GetCropRectWidth();
            }
            // An inward drag that would leave a side of the box under a pixel of the image is not made.
            double pixel = cropData.GetDisplayImageSize().X * cropData.GetScale() / renderer.ImageWidth;
            if (outward < 0 && constraint != CropBoxManipulationConstraint.FixedSize
                && (cropData.GetCropRectWidth() - Math.Abs(dx) < pixel || cropData.GetCropRectHeight() - Math.Abs(dy) < pixel))
            {
                return;
            }
            if (constraint == CropBoxManipulationConstraint.FixedSize)
            {
                cropData.DeltaShiftCropHandles(dy, dx, dy, dx);
                if (outward < 0)
                {
                    // Dragged inward, a box of fixed size moves toward the opposite corner, whose sides bring it back.
                    handle = (HandleDragged)((int)HandleDragged.HandleTopLeft + (int)HandleDragged.HandleBottomRight - (int)handle);
                }
            }
            else
            {
                cropData.DeltaShiftCropHandles(top ? dy : 0, left ? dx : 0, top ? 0 : dy, left ? 0 : dx);
            }
            cropData.ResizeCropRectOntoImage(cropData.GetStraightenAngle() * Math.PI / 180, handle, constraint);
            ShowState();
        }

        private void ApplyCrop_Click(object sender, RoutedEventArgs e)
        {
            if (cropData != null)
            {
                renderer.Crop = CropBoxInPixels();
                ShowState();
            }
        }

        private void CorrectionDown_Click(object sender, RoutedEventArgs e)
        {
            Correct(-10);
        }

        private void CorrectionUp_Click(object sender, RoutedEventArgs e)
        {
            Correct(10);
        }

        /// <summary>
        /// Steps the chosen correction's slider; noise reduction is the Denoise product's.
        /// </summary>
        private void Correct(double step)
        {
            if (imageFile == null)
            {
                return;
            }
            CorrectionSlider slider = sliders[CorrectionComboBox.SelectedIndex];
            WithProduct(slider.GetCorrectionType() == PSXEditType.Denoise ? AppConstants.InAppDenoiseProduct : null, () =>
            {
                slider.Value = Math.Max(slider.Minimum, Math.Min(slider.Maximum, slider.Value + step));
                CorrectionSlider_ValueChanged(slider);
            });
        }

        private void CorrectionSlider_ValueChanged(CorrectionSlider slider)
        {
            renderer.SetAdjustment(slider.GetCorrectionType(), slider.Value);
            ShowState();
        }

        private void Looks_Click(object sender, RoutedEventArgs e)
        {
            if (imageFile == null)
            {
                return;
            }
            WithProduct(AppConstants.InAppLooksProduct, () =>
            {
                renderer.Look = PremiumLook;
                ShowState();
            });
        }

        /// <summary>
        /// Runs what needs the product (none when null) once it is purchased, asking the store when
        /// it is not yet; a purchase the store does not make leaves the product locked.
        /// </summary>
        private void WithProduct(string productId, Action use)
        {
            if (productId == null || InAppPurchase.Instance.isProductPurchased(productId))
            {
                use();
                return;
            }
            InAppPurchase.Instance.purchaseInAppProductAsync(productId, async (error, sender, id) =>
            {
                if (error == InAppError.InAppError_OK)
                {
                    use();
                }
                else
                {
                    await new MessageDialog((id == AppConstants.InAppLooksProduct ? "Premium Looks are" : "Noise Reduction is") + " locked: the purchase was not made.").ShowAsync();
                }
            });
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            if (imageFile == null)
            {
                return;
            }
            FileSavePicker picker = new FileSavePicker { SuggestedStartLocation = PickerLocationId.PicturesLibrary, SuggestedFileName = System.IO.Path.GetFileNameWithoutExtension(imageFile.Name) + "_edited" };
            picker.FileTypeChoices.Add("JPEG", new List<string> { ".jpg" });
            StorageFile target = await picker.PickSaveFileAsync();
            if (target != null)
            {
                await renderer.RenderToFileAsync(target, true);
                TrackingHelper.SaveCountFor(TrackingHelper.PSXOMNITURECOUNTTYPE.IMAGESAVED);
                ApplicationNotifications.ShowSingleStringTextNotification("Image saved");
            }
        }

        /// <summary>
        /// Renders the image files a share reads under a new share id, which it returns.
        /// </summary>
        private async Task<string> RenderShareImages(params string[] types)
        {
            string shareId = ShareHelper2.GetUniqueShareId();
            await ShareHelper2.getImagePathForUniqueId(shareId);
            StorageFolder images = await ApplicationData.Current.LocalFolder.GetFolderAsync(@"Share\Images");
            foreach (string type in types)
            {
                StorageFile file = await images.CreateFileAsync(shareId + type + ".jpg", CreationCollisionOption.ReplaceExisting);
                await renderer.RenderToFileAsync(file, type.EndsWith("Edited"));
            }
            return shareId;
        }

        /// <summary>
        /// Opens the Oz dialog (which signs in when needed) on a share of the edited image: the
        /// dialog queues it to the album picked, as a new asset, or as a new revision of the asset
        /// the image came from.
        /// </summary>
        private async void ShareToOz_Click(object sender, RoutedEventArgs e)
        {
            if (imageFile == null || !ApplicationUtils.IsNetworkConnected(true))
            {
                return;
            }
            string shareId = await RenderShareImages(OzShareImages);
            MemoryStream original = new MemoryStream();
            StorageFile originalFile = await ApplicationFileUtils.getStorageFileForPath(ShareHelper2.getPathForImage(shareId, "Original"));
            using (Stream originalData = await originalFile.OpenStreamForReadAsync())
            {
                await originalData.CopyToAsync(original);
            }
            IDictionary<string, string> shareProperties = new Dictionary<string, string>
            {
                { "SHA256", ShareHelper2.calculateSHA(original.ToArray()) },
                { "SSO_SOURCE", "AdobeID" }, { "SHARE_ID", shareId }, { "CAPTURE_TIME", imageFile.DateCreated.UtcDateTime.ToString("s") },
                { "IMAGE_WIDTH", renderer.ImageWidth.ToString() }, { "IMAGE_HEIGHT", renderer.ImageHeight.ToString() },
                { "CROP_WIDTH", renderer.Crop.Width.ToString() }, { "CROP_HEIGHT", renderer.Crop.Height.ToString() },
                { "ORIENTATION", renderer.Orientation.ToString() }, { "XMP_LOOK", renderer.GetXmpLook() }, { "XMP_BASE", renderer.GetXmpBase() },
            };
            if (ozAsset != null)
            {
                shareProperties["OZ_ASSET_ID"] = ozAsset.OzAssetId;
                shareProperties["LINK_LATEST_REVISION"] = ozAsset.LinkOfLatestRevision;
                shareProperties["LINK_MASTER"] = ozAsset.OzMasterImageHREF;
            }
            OZDialog.Activate(shareProperties, delegate
            {
                // The dialog adds the catalog when it queues the share.
                if (shareProperties.ContainsKey("CATALOG_ID"))
                {
                    TrackingHelper.SaveCountFor(TrackingHelper.PSXOMNITURECOUNTTYPE.IMAGESHARED);
                }
                else
                {
                    ShareHelper2.deleteImages(shareId);
                }
            });
            OZDialog.Visibility = Visibility.Visible;
        }

        private void ShareToFacebook_Click(object sender, RoutedEventArgs e)
        {
            if (imageFile == null || !ApplicationUtils.IsNetworkConnected(true))
            {
                return;
            }
            FBConnection facebook = FBConnection.GetInstance();
            if (facebook.IsLoggedIn())
            {
                ShareToFacebook();
                return;
            }
            LoggedInHandler loggedIn = null;
            loggedIn = async token =>
            {
                facebook.LoggedInHandlerEvent -= loggedIn;
                if (token != null)
                {
                    ShareToFacebook();
                }
                else
                {
                    await new MessageDialog("There was an error connecting to Facebook. Please try again.").ShowAsync();
                }
            };
            facebook.LoggedInHandlerEvent += loggedIn;
            facebook.Login();
        }

        /// <summary>
        /// Queues the post of the edited image, which the task queue uploads.
        /// </summary>
        private async void ShareToFacebook()
        {
            string shareId = await RenderShareImages("2048_Edited");
            TaskObject task = new TaskObject { mTaskId = shareId, mShareDestination = AppConstants.SOURCE_FACEBOOK, mDictionary = new Dictionary<string, string>() };
            TaskQueueManager.GetInstance().AddTaskRequest(task, TaskType.PSXShare);
            TrackingHelper.SaveCountFor(TrackingHelper.PSXOMNITURECOUNTTYPE.IMAGESHARED);
            ApplicationNotifications.ShowSingleStringTextNotification("Uploading Image...");
        }
    }
}
