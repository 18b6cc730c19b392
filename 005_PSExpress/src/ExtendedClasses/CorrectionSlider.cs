/*
 * Slider that carries a PSXEditType, given at construction and replaceable later, so code that
 * receives the slider can read back which correction it stands for.
 */
using PSXEditor;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;


namespace PSExpress.ExtendedClasses
{
    public class CorrectionSlider : Slider
    {
        private PSXEditType mCorrectionType;

        public CorrectionSlider(PSXEditType inEditType)
        {
            mCorrectionType = inEditType;
        }

        public PSXEditType GetCorrectionType()
        {
            return mCorrectionType;
        }

        public void SetCorrectionType(PSXEditType inEditType)
        {
            mCorrectionType = inEditType;
        }  

    }
}
