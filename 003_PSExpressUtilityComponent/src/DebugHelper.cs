/*
 * Writes a message to the debug output; builds without DEBUG drop these calls.
 */
using System.Diagnostics;

namespace PSExpressUtilityComponent
{
    public sealed partial class DebugHelper
    {
        public static void LogAMessage(string debugMessage)
        {
            // For debug log
            Debug.WriteLine(debugMessage);
        }
    }
}
