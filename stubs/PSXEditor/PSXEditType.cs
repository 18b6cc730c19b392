// Stand-in for the photo engine (a renderer) that the editor drives: the kinds of adjustment it offers.
namespace PSXEditor
{
    public enum PSXEditType
    {
        Exposure,
        Contrast,
        Clarity,
        Vibrance,
        Denoise
    }
}
