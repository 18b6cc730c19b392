/*
 * Declares the media event kinds, numbered from Close at zero upward in declared order.
 */
using VALMETRA.Measurement;
using System.Net.Http;
using Windows.Foundation; 
using Windows.Foundation.Collections;
using Windows.UI.Xaml;

namespace VALMETRA.Measurement
{
    enum AMMediaEventType
    {
        Close = 0,
        Play,
        Stop,
        Monitor,
        Track,
        Complete,
    };
}
