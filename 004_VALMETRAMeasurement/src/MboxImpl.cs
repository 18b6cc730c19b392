/*
 * Loads one mbox's content over HTTP and passes it to a callback. A parent factory supplies the
 * base request URL and an enabled flag, and parameters added beforehand are appended to that URL
 * with their values escaped. Load fetches the URL with a per-request timeout and passes the UTF-8
 * reply to mboxDelegate. It passes defaultContent instead when the factory is disabled, the reply
 * is empty or the request throws. The constructor leaves parentFactory and mboxDelegate null, so
 * both must be set before Load.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using System;

using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Collections.Generic;
using System.Threading;

namespace VALMETRA.Measurement
{
    internal sealed partial class MboxImpl
    {
        /// <summary>
        /// Used when maxResponseTime is zero or negative, so a value of -1 gives a 2-second
        /// timeout.
        /// </summary>
        private static double DEFAULT_TIMEOUT = 2; // seconds

        public string name;
        public MboxContentConsumerDelegate mboxDelegate;
        public MboxFactory parentFactory;
        /// <summary>
        /// Seconds to wait for the mbox server.
        /// </summary>
        public double maxResponseTime;
        public string defaultContent;

        private HttpClient _httpClient;
        /// <summary>
        /// Extra query parameters by name, appended to the request URL by BuildMboxRequestURL.
        /// </summary>
        private IDictionary<String, Object> _mboxParameters;

        public MboxImpl()
        {
            name = String.Empty;
            mboxDelegate = null;
            parentFactory = null;
            maxResponseTime = DEFAULT_TIMEOUT;
            // A single client per instance, reused by every Load call.
            _httpClient = new HttpClient();
            _mboxParameters = new Dictionary<string, Object>();
        }

        public void AddMboxParameter(string paramName, string paramValue)
        {
            // Sets the value only when ObjectForKey yields null for the name, so a name that
            // already has a value keeps its first one.
            if (_mboxParameters.ObjectForKey(paramName) == null)
            {
                _mboxParameters.SetObjectForKey(paramName, paramValue);
            }
        }


        /// <summary>
        /// When the factory is disabled, the request fails or the reply is empty, the delegate
        /// receives defaultContent instead of server content.
        /// </summary>
        public async void Load()
        {
            // Reads parentFactory, so it must be assigned before Load runs.
            if (!parentFactory.isEnabled)
            {
                PrintDebug("WARNING: MBoxFactory is disabled.  Default content being returned for all related mboxes.");
                mboxDelegate(defaultContent);
                return;
            }

            // Exceptions, including a timeout, are logged here and the delegate receives
            // defaultContent.
            try
            {
                // Create a request.
                Double timeout = maxResponseTime > 0 ? maxResponseTime : DEFAULT_TIMEOUT;
                // The timeout goes with each request, since the shared client's own cannot change
                // once it has sent one.
                using var timeoutSource = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));

                var requestUrl = BuildMboxRequestURL();

                var responseString = String.Empty;
                var responseBytes = await _httpClient.GetByteArrayAsync(requestUrl, timeoutSource.Token);
                // An empty body leaves responseString empty, and the check below then sends
                // defaultContent.
                if (responseBytes.Length > 0)
                {
                    responseString = System.Text.Encoding.UTF8.GetString(responseBytes, 0, responseBytes.Length);
                }

                if (responseString.Length > 0)
                {
                    PrintDebug(String.Format("TRACE: Mbox({0}) Result: {1}", name, responseString));
                    mboxDelegate(responseString);
                }
                else
                {
                    PrintDebug(String.Format("ERROR: Mbox({0}) response was blank.", name));
                    mboxDelegate(defaultContent);
                }
            }
            catch (Exception e)
            {
                PrintDebug(e.Message);
                mboxDelegate(defaultContent);
            }
        }

        private String BuildMboxRequestURL()
        {
            // Only parameter values are escaped; the mbox name and the parameter keys go in
            // unchanged. With name "hero" and parameter q = "a b", this appends
            // "&mbox=hero&q=a%20b" to the base URL.
            var fullRequestURL = String.Format("{0}{1}{2}", parentFactory.GetBaseRequestURL(), "&mbox=", name);

            foreach (var kvp in _mboxParameters)
            {
                var encodedParamValue = Uri.EscapeDataString(kvp.Value.ToString());
                fullRequestURL += String.Format("&{0}={1}", kvp.Key, encodedParamValue);
            }

            PrintDebug(String.Format("TRACE: Mbox({0}) loading url: {1}", name, fullRequestURL));
            return fullRequestURL;
        }

        private void PrintDebug(String message)
        {
            var debugLogging = parentFactory.debugLogging;
        }
    }
}
