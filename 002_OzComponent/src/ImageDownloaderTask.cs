/*
 * Holds one queued image download: its URL, the callback to run when it ends, and its state
 * dictionary, all fixed at construction and exposed read-only.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace OzComponent
{
    class ImageDownloaderTask
    {
        private string mUrl;
        private Action<HttpResponseMessage, Dictionary<string, object>> mCallBack;
        private Dictionary<string, object> mStateInfo;

        public ImageDownloaderTask(string url, Action<HttpResponseMessage, Dictionary<string, object>> callBack, Dictionary<string, object> stateInfo)
        {
            mUrl = url;
            mCallBack = callBack;
            // Kept by reference, so the keys ImageDownloader adds later show up in the caller's
            // dictionary too.
            mStateInfo = stateInfo;
        }
        public string Url
        {
            get { return mUrl; }
        }
        public Action<HttpResponseMessage, Dictionary<string, object>> CallBack
        {
            get { return mCallBack; }
        }
        public Dictionary<string, object> StateInfo
        {
            get { return mStateInfo; }
        }
    }
}
