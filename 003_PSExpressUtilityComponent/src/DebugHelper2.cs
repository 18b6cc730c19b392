/*
 * Offers a static debug-notification call whose body takes no action.
 */
using Windows.Foundation.Collections;

namespace PSExpressUtilityComponent
{
    public sealed class DebugHelper2
    {
        public static void SendDebugNotification(string debugMessage)
        {
            
        }
    }
}
