/*
 * Builds request URLs for an mbox server and sends event requests in the background, carrying
 * cookies between calls in local settings. Create hands out MboxImpl objects that point back to
 * this factory. RecordEvent starts a GET whose Set-Cookie response headers are appended to a
 * stored cookie list. That list is keyed by COOKIE_JAR plus _pcId, so calling
 * UseFirstPartyCookieOnly changes which list later calls read, write and clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Windows.Storage;
using System.Threading.Tasks;

namespace VALMETRA.Measurement
{ 
	internal sealed partial class MboxFactory : IADMS_MboxFactoryClass
	{
		// private
		private string _pcId;
		private string _sessionId;
		/// <summary>
		/// Already percent-encoded, so it is placed into the query string unchanged.
		/// </summary>
		private readonly static string MBOX_CONTENT_TYPE = "text%2Fplain%3Bcharset%3Dutf-8";
		private readonly static string MBOX_SERVER_PROTOCOL = "https://";
		private readonly static string MBOX_SERVER_SUFFIX = ".tt.omtrdc.net";
		private readonly static string COOKIE_JAR = "CookieJar";

		public string clientCode;
		public string mboxServerURL;
		public bool debugLogging;
		public bool isEnabled;

		// constructor
		public MboxFactory()
		{
			_pcId = string.Empty;
			_sessionId = string.Empty;
			clientCode = string.Empty;
			mboxServerURL = string.Empty;
			debugLogging = false;
			isEnabled = true;
		}

		public MboxFactory(string theClientCode)
			: this()
		{
			clientCode = theClientCode;
			// The MBOX_SERVER_URL setting, when present, names the host instead.
			mboxServerURL = string.Format("{0}{1}", MBOX_SERVER_PROTOCOL, LocalSettingsHelper.GetValue("MBOX_SERVER_URL") as string ?? theClientCode + MBOX_SERVER_SUFFIX); //"https://{Client Code}.tt.omtrdc.net"
		}

		// public methods
		public void ClearCookies()
		{
			// Clears only the list stored under the current _pcId.
			LocalSettingsHelper.SetValueForKey(string.Format("{0}{1}", COOKIE_JAR, _pcId), null);
		}

		public MboxImpl Create(string mboxName, MboxContentConsumerDelegate mboxDelegate)
		{
			MboxImpl valmetraMbox = new MboxImpl();
			valmetraMbox.name = mboxName;
			valmetraMbox.mboxDelegate = mboxDelegate;
			valmetraMbox.parentFactory = this;
			return valmetraMbox;
		}

		public void RecordEvent(string mboxName)
		{
			string requestURL = string.Format("{0}&mbox={1}", GetBaseRequestURL(), mboxName);
			// The URL, including its timestamp, is fixed here; the request runs without being
			// awaited, so the caller never sees its outcome.
			Task.Run(() => BackgroundRecordEvent(requestURL));
		}

		public void UseFirstPartyCookieOnly(string mboxSession, string mboxPC)
		{
			_sessionId = mboxSession;
			_pcId = mboxPC;
		}

		// helper methods
		private async Task BackgroundRecordEvent(string url)
		{
			using HttpClient client = new HttpClient();
			// A missing setting gives an empty list, and the Cookie header is then sent as an
			// empty string.
			List<string> cookies = new List<string>(LocalSettingsHelper.GetValue(string.Format("{0}{1}", COOKIE_JAR, _pcId)) as string[] ?? new string[0]);
			string cookieString = string.Empty;
			foreach (string cookie in cookies)
			{
				string cookieValue = GetValueFromCookie(cookie);
				if (!string.IsNullOrEmpty(cookieValue))
				{
					// Only the leading name=value part of each unexpired cookie is sent, so "a=b;
					// path=/" contributes "a=b;".
					cookieString += string.Format("{0};", cookieValue);
				}
			}
			client.DefaultRequestHeaders.TryAddWithoutValidation("Cookie", cookieString);
			using HttpResponseMessage valmetraResponse = await client.GetAsync(url);
			IEnumerable<string> valmetraCookies;
			if (!valmetraResponse.Headers.TryGetValues("Set-Cookie", out valmetraCookies))
			{
				// Without Set-Cookie the stored list is left unchanged.
				return;
			}
			foreach (string valmetraCookie in valmetraCookies)
			{
				// Received cookies are appended to the stored list; earlier copies with the same
				// name are kept too.
				cookies.Add(valmetraCookie);
			}
			// Expired entries are written back too; they are only skipped when the header is
			// built.
			LocalSettingsHelper.SetValueForKey(string.Format("{0}{1}", COOKIE_JAR, _pcId), cookies.ToArray());
		}

		private string GetValueFromCookie(string cookie)
		{
			if (CookieIsExpired(cookie))
			{
				return null;
			}
			return cookie.SplitIfNotNull(';')[0];
		}

		private bool CookieIsExpired(string cookie)
		{
			List<string> splittedCookies = cookie.SplitIfNotNull(';');
			foreach (string splittedCookie in splittedCookies)
			{
				if (splittedCookie.Contains("expires", StringComparison.OrdinalIgnoreCase))
				{
					// Takes the text after the first '=' in the expires part and drops its first
					// five characters before parsing.
					string expireDate = splittedCookie.SplitIfNotNull('=')[1].Substring(5); //OTHERWISE IS a.b=c; expires=Monday;
					DateTime outDateTime;
					// If parsing fails, outDateTime keeps DateTime.MinValue, so the cookie counts
					// as expired.
					DateTime.TryParse(expireDate, out outDateTime);
					return outDateTime < DateTime.Now;
				}
			}
			// A cookie with no expires attribute is never treated as expired.
			return false;
		}

		internal string GetBaseRequestURL()
		{
			// The session, PC and cross-domain parameters are added only when both _sessionId and
			// _pcId are non-empty.
			return string.Format( "{0}/m2/{1}/ubox/raw?mboxContentType={2}&t={3}&mboxDefault=%2Fimages%2Flog.gif{4}",
				                      mboxServerURL,
				                      clientCode,
				                      MBOX_CONTENT_TYPE,
				                      DateTimeExtensions.TimeSince1970Abs( DateTime.Now ),
				!string.IsNullOrEmpty( _sessionId ) && !string.IsNullOrEmpty( _pcId ) ? string.Format( "&mboxSession={0}&mboxPC={1}&mboxXDomain=disabled", _sessionId, _pcId ) : string.Empty );
		}
	}
}
