using VALMETRA.Measurement;
using System.Net.Http;
using Windows.Foundation; 
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace VALMETRA.Measurement
{
    enum AMMediaEventType
    {
        /// <summary>
        /// Close is pinned at zero; the members after it number upward in order, so reordering
        /// changes their values.
        /// </summary>
        Close = 0,
        Play,
        Stop,
        Monitor,
        Track,
        Complete,
    };
}
