using System;
using System.Collections.Generic;
using PSExpress.Common;
using PSExpress.Source;
using Windows.Storage;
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
    /// The editor: it opens the image its navigation parameter names, or a new one handed to it.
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

        private StorageFile imageFile;

        protected override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {
            EditPageInitializationParameter parameter = navigationParameter as EditPageInitializationParameter;
            if (parameter != null && parameter.ImageFile != null)
            {
                this.OpenNewImageWithIn(parameter.ImageFile);
            }
        }

        public void OpenNewImageWithIn(StorageFile newFile)
        {
            this.imageFile = newFile;
        }
    }
}
