// Stand-in for the Facebook C# SDK's small types: the parsed login callback, the OAuth error a Graph
// request can end in, and a file to post.
using System;

namespace Facebook
{
    public class FacebookOAuthResult
    {
        internal FacebookOAuthResult(string accessToken) { AccessToken = accessToken; }

        public string AccessToken { get; private set; }
    }

    /// <summary>The Graph API refused the request's token (error type OAuthException).</summary>
    public class FacebookOAuthException : Exception
    {
        public FacebookOAuthException(string message) : base(message) { }
    }

    /// <summary>A file sent as a multipart file part.</summary>
    public class FacebookMediaObject
    {
        private byte[] value;

        public string ContentType { get; set; }
        public string FileName { get; set; }

        public FacebookMediaObject SetValue(byte[] value)
        {
            this.value = value;
            return this;
        }

        internal byte[] GetValue() { return value; }
    }
}
