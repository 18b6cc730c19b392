/*
 * Forwards a debug message to ApplicationNotifications, shown as one text notification.
 */
namespace PSExpressUtilityComponent
{
    public sealed partial class DebugHelper
    {
        public static void SendDebugNotification(string debugMessage)
        {
            ApplicationNotifications.ShowSingleStringTextNotification(debugMessage);
        }
    }
}
