/*
 * Names where an image came from; the editor opens an OZ source from its asset file path.
 */
namespace PSExpress.Source
{
    public enum SOURCE_TYPE
    {
        OZ,
        LOCAL,
        CAMERA,
    };
}
