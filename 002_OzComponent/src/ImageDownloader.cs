/*
 * Queues image GET requests and hands them to NetworkManager while fewer than eight URLs sit in
 * its currentActiveCalls. Each task's own callback travels inside its state dictionary, because
 * NetworkManager hands back only that dictionary; HandleDownloadCompleted reads it back, runs it
 * and pulls more work off the queue. NetworkManager also re-runs CheckForPendingTask after every
 * try. The queue and counter are touched only under syncObject.
 */
using System.Net.Http;
using System.Collections.Generic;
using System;
namespace OzComponent
{
    class ImageDownloader
    {
        private object syncObject = new object();
        private static ImageDownloader instance;
        private static readonly object instanceLock = new object();
        private int concurrentTaskCount;
        List<ImageDownloaderTask> pendingRequests;

        private ImageDownloader()
        {
            pendingRequests = new List<ImageDownloaderTask>();
        }

        /// <summary>
        /// Lazy singleton under a lock, so two threads calling this at the same moment share one
        /// instance.
        /// </summary>
        public static ImageDownloader GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new ImageDownloader();
                }

                return instance;
            }
        }

        public void AddDownloadRequest(string url, Action<HttpResponseMessage, Dictionary<string, object>> callBack, Dictionary<string, object> stateInfo)
        {
            lock (syncObject)
            {
                ImageDownloaderTask task = new ImageDownloaderTask(url, callBack, stateInfo);
                pendingRequests.Add(task);
            }
            CheckForPendingTask();
        }

        private void HandleDownloadCompleted(HttpResponseMessage response, Dictionary<string, object> stateInfo)
        {
            lock (syncObject)
            {
                // Never allowed below zero. It only supplies the "ID" value; the cap itself comes
                // from NetworkManager.
                concurrentTaskCount--;

                if (concurrentTaskCount < 0)
                {
                    concurrentTaskCount = 0;
                }
                // This is the callback stored by CheckForPendingTask. It runs under syncObject and
                // may get a null response after a 412 or an exception.
                Action<HttpResponseMessage, Dictionary<string, object>> TaskCallBack = (Action<HttpResponseMessage, Dictionary<string, object>>)stateInfo["IMAGE_DOWNLOAD_COMPLETE"];
                TaskCallBack(response, stateInfo);

                if (pendingRequests.Count > 0)
                {
                    CheckForPendingTask();
                }
            }
        }

        public void clearPendingTasks()
        {
            lock (syncObject)
            {
                pendingRequests.Clear();
            }
        }

        internal void CheckForPendingTask()
        {
            lock (syncObject)
            {
                // SendGetRequest registers the URL before returning, so each pass raises the
                // active count and the loop stops at eight. A queued URL already in flight is
                // dropped, and its callback never runs.
                while (NetworkManager.GetInstance().currentActiveCalls.Count < 8 && pendingRequests.Count > 0)
                {
                    if (pendingRequests.Count > 0)
                    {
                        concurrentTaskCount++;
                        ImageDownloaderTask task = pendingRequests[0];
                        // Add throws if the caller's dictionary already holds "ID" or
                        // "IMAGE_DOWNLOAD_COMPLETE", so each task needs a fresh one.
                        task.StateInfo.Add("ID", concurrentTaskCount);
                        task.StateInfo.Add("IMAGE_DOWNLOAD_COMPLETE", task.CallBack);
                        NetworkManager.GetInstance().SendGetRequest(task.Url, HandleDownloadCompleted, task.StateInfo);
                        pendingRequests.RemoveAt(0);
                    }
                }
            }
        }
    }
}
