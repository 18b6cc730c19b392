/*
 * Declares the callback that receives loaded mbox content as a string, a media monitor callback,
 * and the contracts for mbox factories and content consumers.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using System.Runtime.InteropServices.WindowsRuntime;

namespace VALMETRA.Measurement
{
    public delegate void MboxContentConsumerDelegate(string content);
    internal delegate void VALMETRA_MediaPlayerMonitorHandler(VALMETRA_MediaPlayerMonitor monitor);
    /// <summary>
    /// What an mbox factory offers: mboxes that load content, events, and its cookies.
    /// </summary>
    internal interface IADMS_MboxFactoryClass
    {
        void ClearCookies();
        /// <summary>
        /// Declared to return an MboxImpl for the named mbox, with mboxDelegate as its content
        /// callback.
        /// </summary>
        MboxImpl Create(string mboxName, MboxContentConsumerDelegate mboxDelegate);
        void RecordEvent(string mboxName);
        void UseFirstPartyCookieOnly(string mboxSession, string mboxPC);
    }

    public interface IMboxContentConsumerDelegate
    {
        void Consume(string content);
    }
}
