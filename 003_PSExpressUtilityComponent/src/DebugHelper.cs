using System.Diagnostics;

namespace PSExpressUtilityComponent
{
    public sealed class DebugHelper
    {
        /// <summary>
        /// Output only appears while a debugger is attached.
        /// </summary>
        public static void SendDebugNotification(string debugMessage)
        {
            // For debug log
            Debug.WriteLine(debugMessage);
        }
    }
}
