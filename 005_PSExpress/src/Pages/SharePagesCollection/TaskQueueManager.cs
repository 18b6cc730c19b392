using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using FBComponent;
using OzComponent;
using PSExpress.Source;
using PSExpressUtilityComponent;
using Windows.Storage;
using Windows.Storage.Streams;

namespace PSExpress.Pages.SharePagesCollection
{
    /// <summary>
    /// Queues share tasks and runs them one at a time, to the Oz service or to the social network.
    /// The queue, with the state the running share's upload has reached, is kept in LocalFolder when
    /// the app is suspended, so that a later launch or resume takes it up again at the next step.
    /// </summary>
    public sealed class TaskQueueManager
    {
        private static TaskQueueManager instance;
        private static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };

        private readonly List<TaskObject> queue = new List<TaskObject>();
        private readonly Dictionary<string, PendingTaskStateObject> pendingStates = new Dictionary<string, PendingTaskStateObject>();
        private TaskObject running;
        private bool loaded;

        private TaskQueueManager()
        {
        }

        public static TaskQueueManager GetInstance()
        {
            if (instance == null)
            {
                instance = new TaskQueueManager();
            }
            return instance;
        }

        public void AddTaskRequest(TaskObject task, TaskType taskType)
        {
            lock (queue)
            {
                queue.Add(task);
            }
            RunNextTask();
        }

        /// <summary>
        /// Takes up the tasks kept at the last suspension, then runs the queue.
        /// </summary>
        public async void InitiatePendingTaskExecution()
        {
            if (!loaded)
            {
                loaded = true;
                StorageFile queueFile = await ApplicationFileUtils.getStorageFileInStorageFolder(ApplicationData.Current.LocalFolder, QueueFileName(TaskType.PSXShare));
                if (queueFile != null)
                {
                    StorageFile statesFile = await ApplicationFileUtils.getStorageFileInStorageFolder(ApplicationData.Current.LocalFolder, StatesFileName(TaskType.PSXShare));
                    List<TaskObject> kept = JsonSerializer.Deserialize<List<TaskObject>>(await FileIO.ReadTextAsync(queueFile), fields);
                    List<PendingTaskStateObject> states = statesFile == null ? new List<PendingTaskStateObject>()
                        : JsonSerializer.Deserialize<List<PendingTaskStateObject>>(await FileIO.ReadTextAsync(statesFile), fields);
                    lock (queue)
                    {
                        queue.InsertRange(0, kept.Where(task => !queue.Any(queued => queued.mTaskId == task.mTaskId)));
                        foreach (PendingTaskStateObject state in states.Where(state => !pendingStates.ContainsKey(state.mTaskId)))
                        {
                            pendingStates[state.mTaskId] = state;
                        }
                    }
                }
            }
            RunNextTask();
        }

        /// <summary>
        /// Keeps the tasks not yet finished, the running one first, and the running share's state.
        /// </summary>
        public async Task<bool> SaveQueueAsync(TaskType taskType)
        {
            string tasks, states;
            lock (queue)
            {
                tasks = JsonSerializer.Serialize(queue, fields);
                states = JsonSerializer.Serialize(pendingStates.Values, fields);
            }
            StorageFile queueFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(QueueFileName(taskType), CreationCollisionOption.ReplaceExisting);
            await FileIO.WriteTextAsync(queueFile, tasks);
            StorageFile statesFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(StatesFileName(taskType), CreationCollisionOption.ReplaceExisting);
            await FileIO.WriteTextAsync(statesFile, states);
            return true;
        }

        private static string QueueFileName(TaskType taskType)
        {
            return "PendingTasks_" + taskType + ".json";
        }

        private static string StatesFileName(TaskType taskType)
        {
            return "PendingTaskStates_" + taskType + ".json";
        }

        private void RunNextTask()
        {
            TaskObject next;
            lock (queue)
            {
                if (running != null || queue.Count == 0)
                {
                    return;
                }
                running = next = queue[0];
            }

            if (next.mShareDestination == AppConstants.SOURCE_FACEBOOK)
            {
                ShareToFacebook(next);
            }
            else
            {
                ShareToOz(next);
            }
        }

        private void TaskFinished(TaskObject task)
        {
            lock (queue)
            {
                queue.Remove(task);
                pendingStates.Remove(task.mTaskId);
                running = null;
            }
            RunNextTask();
        }

        /// <summary>
        /// Runs the share through the Oz upload: each state change goes back to the upload with the
        /// edited renditions, until the share ends. A share of an asset that came from the service
        /// becomes a new revision of it. Each state is kept, its text values but the access token in a
        /// PendingTaskStateObject, so a share cut off goes on from the step after the last one that finished.
        /// </summary>
        private async void ShareToOz(TaskObject task)
        {
            OzConnection ozConnection = OzConnection.GetInstance();
            ShareCompletionHandler shareHandler = null;
            shareHandler = async (shareId, message, state) =>
            {
                if (shareId != task.mTaskId)
                {
                    return;
                }
                if (message == "State change" && state != null)
                {
                    lock (queue)
                    {
                        pendingStates[shareId] = new PendingTaskStateObject { mTaskId = shareId, mProperties = state.Where(entry => entry.Value is string && entry.Key != "accessToken").ToDictionary(entry => entry.Key, entry => (string)entry.Value) };
                    }
                    await AddEditedRenditions(shareId, state);
                    ozConnection.UploadImageToRevelCreateNewAsset(shareId, state);
                    return;
                }
                ozConnection.ShareCompletionHandlerEvent -= shareHandler;
                TaskFinished(task);
            };
            ozConnection.ShareCompletionHandlerEvent += shareHandler;

            PendingTaskStateObject pending;
            lock (queue)
            {
                pendingStates.TryGetValue(task.mTaskId, out pending);
            }
            Dictionary<string, object> stateInfo = pending == null ? new Dictionary<string, object>() : pending.mProperties.ToDictionary(entry => entry.Key, entry => (object)entry.Value);
            stateInfo["shareProperties"] = task.mDictionary;
            stateInfo["shareId"] = task.mTaskId;
            await AddEditedRenditions(task.mTaskId, stateInfo);
            if (pending == null && task.mDictionary.ContainsKey("OZ_ASSET_ID") && task.mDictionary["OZ_ASSET_ID"] != null)
            {
                ozConnection.CreateNewAssetRevisionOnOz(task.mTaskId, stateInfo);
            }
            else
            {
                ozConnection.UploadImageToRevelCreateNewAsset(task.mTaskId, stateInfo);
            }
        }

        private async void ShareToFacebook(TaskObject task)
        {
            string caption = task.mDictionary.ContainsKey("CAPTION") ? task.mDictionary["CAPTION"] : null;
            await FBConnection.GetInstance().UploadImageToFBCreateAsset(task.mTaskId, caption);
            TaskFinished(task);
        }

        /// <summary>
        /// The edited renditions the revision upload sends, from the images the editor wrote for the
        /// share: 144h, 1440 (sent as 1024) and the 2x thumbnail.
        /// </summary>
        private static async Task AddEditedRenditions(string shareId, IDictionary<string, object> stateInfo)
        {
            stateInfo["fileName"] = shareId + "Edited.jpg";
            foreach (var rendition in new Dictionary<string, string> { { "144", "144h_Edited" }, { "1024", "1440_Edited" }, { "2xthumb", "thumbnail2x_Edited" } })
            {
                InMemoryRandomAccessStream imageStream = new InMemoryRandomAccessStream();
                byte[] pixelData = null;
                uint width = 0, height = 0;
                StorageFile imageFile = await ApplicationFileUtils.getStorageFileForPath(ShareHelper2.getPathForImage(shareId, rendition.Value));
                if (imageFile != null)
                {
                    using (Stream imageData = await imageFile.OpenStreamForReadAsync())
                    {
                        MemoryStream bytes = new MemoryStream();
                        await imageData.CopyToAsync(bytes);
                        pixelData = bytes.ToArray();
                    }
                    imageStream.AsStreamForWrite().Write(pixelData, 0, pixelData.Length);
                    var imageProperties = await imageFile.Properties.GetImagePropertiesAsync();
                    width = imageProperties.Width;
                    height = imageProperties.Height;
                }
                stateInfo["pixelData_" + rendition.Key] = pixelData;
                stateInfo["width_" + rendition.Key] = (int)width;
                stateInfo["height_" + rendition.Key] = (int)height;
                stateInfo["theStream_" + rendition.Key] = imageStream;
            }
        }
    }
}
