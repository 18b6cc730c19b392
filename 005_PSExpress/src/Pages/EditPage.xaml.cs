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
}
