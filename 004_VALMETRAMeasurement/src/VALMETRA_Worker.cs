/*
 * Sends queued measurement hits as HTTP requests, one at a time and in order, from a single
 * background task, and can keep their URIs in DataCache/OfflineHits.txt under the app's local
 * folder. Queue adds a request, loading saved hits first, then calls BringOnline, which starts the
 * send loop unless one is running or the worker is forced offline. The loop sends the head of the
 * queue, removes it on success and waits at least 5 ms before the next. On failure it stops,
 * keeping the hit at the front when trackOffline is set and clearing the queue otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using Windows.Storage;
using Windows.Storage.Streams;
using System.Runtime.Serialization.Json;

namespace VALMETRA.Measurement
{
	class VALMETRA_Worker
	{
		private static object _padlock = new object ();
		private static object _ioLock = new object();
		private static HttpClient _httpClient = new HttpClient();
		/// <summary>
		/// Null until the first Queue call loads it from disk; index 0 is the next hit to send.
		/// </summary>
		private List<HttpRequestMessage> _queuedMessages;
		private Task _backgroundTask;
		private bool _bgTaskRunning;
		private bool _offlineForced;
		private bool _syncLock;
		private bool _fileBeingAccessed;
		private StringBuilder _hitsStringBuilder = new StringBuilder ();

		// Public fields
		public int offlineLimit;
		public double throttleDelay;
		public bool trackOffline;

		// Debugging utilities
		public bool debuggingEnabled;

		public VALMETRA_Worker ()
		{
			lock (_padlock)
			{
				_queuedMessages = null;
				_backgroundTask = null;

				_offlineForced = false;
				_bgTaskRunning = false;
				_syncLock = false;
				_fileBeingAccessed = false;

				throttleDelay = 0;

				BringOnline (true);
			}
		}

		/// <summary>
		/// Add a URL to the queue of measurements waiting to be sent
		/// </summary>
		/// <param name="request">Queued request.</param>
		public void Queue(HttpRequestMessage request)
        {
            if (!trackOffline && _offlineForced)
                return;

			lock (_padlock)
			{
	            if (_queuedMessages == null)
	            {
	                LoadFromDisk ();
	            }

				try {
					_queuedMessages.Add (request);
					// When tracking offline, the oldest hits are dropped beyond offlineLimit: with
					// a limit of 3 and three queued, adding a fourth removes the first, and a
					// limit of 0 removes each hit as it arrives.
					while (trackOffline && _queuedMessages.Count > offlineLimit) {
						_queuedMessages.RemoveAt (0);
					}
				} catch (Exception ex) {
					DebugLog (String.Format("error adding hit to queue: {0}", ex.Message));
				}
			}

			BringOnline (false);
		}
			

		/// <summary>
		/// Stops the send loop by setting the flag it checks each pass, waits for the running task
		/// to end, then saves the remaining queue when trackOffline is set.
		/// </summary>
		public void TakeOffline() {
			_offlineForced = true;
			if (_bgTaskRunning)
			{
				_backgroundTask.Wait ();
				_bgTaskRunning = false;
			}
			if (trackOffline) PersistToDisk ();
		}

		public static void Sleep (int milliseconds)
		{
			// The event is never set, so WaitOne just blocks the calling thread for the full time.
			ManualResetEvent sleepHandle = new ManualResetEvent (false);
			sleepHandle.WaitOne (milliseconds);
		}


		public void BringOnline(bool userRequested)
        {
            if (userRequested)
                _offlineForced = false;

			bool start;
			lock (_padlock)
			{
				// Checked and set under the lock, so two callers never start two send loops.
				start = !_bgTaskRunning && !_offlineForced;
				_bgTaskRunning |= start;
			}
			if (start)
			{
				lock (_padlock)
					_backgroundTask = Task.Run (async () =>
						{
							double sendDelay = this.throttleDelay;

							// throttleDelay is read once per loop start and floored at 5 ms
							// between sends.
							if (sendDelay < 5)
								sendDelay = 5;

							while (!_offlineForced)
							{
								if (_syncLock)
								{
									Sleep(10);
									continue;
								}

								_syncLock = true;

								HttpRequestMessage queuedRequest = null;
								lock (_padlock)
								{
									if (_queuedMessages != null && _queuedMessages.Count > 0)
									{
										// The head is read, not removed, so it stays queued until
										// its response is judged.
										queuedRequest = _queuedMessages [0]; // get first message
									} else {
										_syncLock = false;
										break;
									}
								}

								try {
                                    HttpResponseMessage response = await _httpClient.SendAsync(queuedRequest);

									// remove from queue - only if it's OK
									lock (_padlock)
									{
										// Success is judged by the status code, whatever its reason
										// phrase.
										if (response.IsSuccessStatusCode)
										{
											_queuedMessages.Remove (queuedRequest);
											if (trackOffline) PersistToDisk ();
										} else {
											DebugLog (String.Format ("VALMETRA_Measurement error: Hit did not get sent properly: returned message: {0}", response != null ? response.ReasonPhrase : "Unknown"));

											_queuedMessages.Remove(queuedRequest);
											// put back at the front of the queue
											if (trackOffline)
											{
												// A fresh message with the same URI takes the old
												// one's place, because HttpClient does not send one
												// request message twice.
												_queuedMessages.Insert(0, new HttpRequestMessage (HttpMethod.Get, queuedRequest.RequestUri.AbsoluteUri));
												PersistToDisk();
											}
											else
												_queuedMessages.Clear();
											_syncLock = false;
											break; // don't process any more queued items
										}
									}
								} catch (Exception ex) {
									DebugLog(String.Format("VALMETRA.Measurement error: error sending hit: {0}", ex.Message));

									lock (_padlock)
									{
										_queuedMessages.Remove(queuedRequest);
										// put back at the front of the queue
										if (trackOffline)
										{
											_queuedMessages.Insert(0, new HttpRequestMessage(HttpMethod.Get, queuedRequest.RequestUri.AbsoluteUri));
											PersistToDisk();
										}
										else
											_queuedMessages.Clear();
									}
									_syncLock = false;
									break; // don't process any more queued items
								} finally {
									_syncLock = false;
								}

								Sleep((int)sendDelay);
							}

							// Reached when the queue is empty, a send fails or the worker is taken
							// offline; a later Queue or BringOnline call starts a new loop.
							_bgTaskRunning = false;
						});
			} else if (trackOffline && !_bgTaskRunning)
				PersistToDisk();

			// Leaves the offline flag set only when it was already set and the caller is not a
			// user request.
			if (!_offlineForced || userRequested)
				_offlineForced = false;
		}
			

		/// <summary>
		/// Returns true only for status 408, the request timeout.
		/// </summary>
		private bool UrlErrorIsValid(HttpStatusCode status) {
			// 408 is the only session timeout that can be acceptable to wait longer and try again
			switch ((int)status) {
			case 408:
				return true;
			}
			return false;
		}

		private void PersistToDisk()
        {
            // A queue never loaded leaves the file as it is.
            if (_queuedMessages != null)
                WriteFile("OfflineHits.txt", _queuedMessages);
		}

		private void LoadFromDisk() {
            string loadContent = ReadFile("OfflineHits.txt");
            // A missing or empty file gives an empty queue; text that does not parse as a JSON
            // string array also deletes the file.
            if (string.IsNullOrEmpty(loadContent))
            {
                _queuedMessages = new List<HttpRequestMessage>();
                return;
            }

            var jsonArray = DeserializeJson<List<string>>(loadContent);

            if (jsonArray == null)
            {
                DeleteFile("OfflineHits.txt");
                _queuedMessages = new List<HttpRequestMessage>();
                return;
            }

            var userAgent = VALMETRA_DefaultValues.GetDefaultUserAgent();

			lock (_ioLock) {
				_queuedMessages = _queuedMessages ?? new List<HttpRequestMessage> ();

				// Each saved URI becomes a GET request with the default user agent header.
				foreach (string hitUri in jsonArray) {
					HttpRequestMessage message = new HttpRequestMessage (HttpMethod.Get, hitUri);
					message.Headers.Add ("User-Agent", userAgent);
					_queuedMessages.Add (message);
				}
			}
		}
			
		private string ReadFile(string filename) {
			// Waits in 10 ms steps while another read holds the flag.
			while(_fileBeingAccessed) {
				Sleep(10);
			}

			_fileBeingAccessed = true;

			try {
                StorageFolder localFolder = ApplicationData.Current.LocalFolder;
                // A missing folder or file makes Block return null, and the next call throws,
                // which the catch turns into a null result.
                var theFolder = localFolder.GetFolderAsync("DataCache").Block();

                StorageFile file = theFolder.GetFileAsync(filename).Block();

                using var randomAccessStream = file.OpenAsync(FileAccessMode.Read).Block();
                var inputStream = randomAccessStream.GetInputStreamAt(0);
                using var reader = new DataReader(inputStream);
                reader.LoadAsync((uint)randomAccessStream.Size).Block();
                var content = reader.ReadString((uint)randomAccessStream.Size);
                reader.DetachStream();

				_fileBeingAccessed = false;

				return content;

			} catch {
				_fileBeingAccessed = false;
				return null;
			}

		}


		private void WriteFile(string filename, List<HttpRequestMessage> contents)
        {
            StorageFolder localFolder = ApplicationData.Current.LocalFolder;
            var theFolder = localFolder.CreateFolderAsync("DataCache", CreationCollisionOption.OpenIfExists).Block();
			
			lock(_padlock) {
                // ReplaceExisting empties the file, so the append writes the full new content; an
                // empty queue leaves an empty file, which LoadFromDisk reads as no hits.
                StorageFile file = theFolder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting).Block();

                var content = "";
                if (contents.Count > 0)
                {
                    var hitUris = new List<string>();
                    foreach (var message in contents)
                    {
                        hitUris.Add(message.RequestUri.AbsoluteUri);
                    }
                    content = SerializeToJson(hitUris);
                }
                FileIO.AppendTextAsync(file, content).Block();
			}
		}
			

		private void DeleteFile(string filename) {
            StorageFolder localFolder = ApplicationData.Current.LocalFolder;
            var theFolder = localFolder.GetFolderAsync("DataCache").Block();

            try
            {
                // The catch also covers a missing DataCache folder, since theFolder is then null.
                StorageFile file = theFolder.GetFileAsync("OfflineHits.txt").Block();
                file.DeleteAsync().Block();
            }
            catch
            {
                DebugLog("VALMETRA.Measurement info: Attempted to delete a file that doesn't exist, exception handled");
            }
		}

		private string SerializeToJson(object instance)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				var serializer = new DataContractJsonSerializer (instance.GetType ());
				serializer.WriteObject (ms, instance);
				ms.Position = 0;
				using (var reader = new StreamReader (ms)) {
					return reader.ReadToEnd ();
				}
			}
		}

		private T DeserializeJson<T>(string json)
		{
			try{
				// Any failure, including text that is not a JSON array of strings, returns
				// default(T), which is null for the list loaded by LoadFromDisk.
				byte[] byteArray = Encoding.Unicode.GetBytes (json);
				 
				using (MemoryStream ms = new MemoryStream (byteArray)) {
					var serializer = new DataContractJsonSerializer (typeof(T));
					return (T)serializer.ReadObject (ms);
				}
			} catch {
				return default(T);
			}
		}

		public int TrackingSizeQueue()
		{
			// Read without the lock; a queue not yet loaded counts as 0 even if the file holds
			// hits.
			if (_queuedMessages != null)
				return _queuedMessages.Count;

			return 0;
		}

		public void ClearTrackingQueue()
		{
			lock (_padlock)
			{
				if (_queuedMessages != null)
					_queuedMessages.Clear();
			}
			// Removes the saved file as well, so cleared hits do not come back on the next load.
			DeleteFile("OfflineHits.txt");
		}

		private void DebugLog(string message)
		{
			Debug.WriteLine(message);
		}

	}
}
