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
    /// The queue is kept in LocalFolder when the app is suspended, so that a later launch or resume
    /// takes it up again.
    /// </summary>
    public sealed class TaskQueueManager
    {
        private static TaskQueueManager instance;
        private static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };

        private readonly List<TaskObject> queue = new List<TaskObject>();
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
                    List<TaskObject> kept = JsonSerializer.Deserialize<List<TaskObject>>(await FileIO.ReadTextAsync(queueFile), fields);
                    lock (queue)
                    {
                        queue.InsertRange(0, kept.Where(task => !queue.Any(queued => queued.mTaskId == task.mTaskId)));
                    }
                }
            }
            RunNextTask();
        }

        /// <summary>
        /// Keeps the tasks not yet finished, the running one first.
        /// </summary>
        public async Task<bool> SaveQueueAsync(TaskType taskType)
        {
            string tasks;
            lock (queue)
            {
                tasks = JsonSerializer.Serialize(queue, fields);
            }
            StorageFile queueFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(QueueFileName(taskType), CreationCollisionOption.ReplaceExisting);
            await FileIO.WriteTextAsync(queueFile, tasks);
            return true;
        }

        private static string QueueFileName(TaskType taskType)
        {
            return "PendingTasks_" + taskType + ".json";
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
                running = null;
            }
            RunNextTask();
        }

        /// <summary>
        /// Runs the share through the Oz upload: each state change goes back to the upload with the
        /// edited renditions, until the share ends. A share of an asset that came from the service
        /// becomes a new revision of it.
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
                    await AddEditedRenditions(shareId, state);
                    ozConnection.UploadImageToRevelCreateNewAsset(shareId, state);
                    return;
                }
                ozConnection.ShareCompletionHandlerEvent -= shareHandler;
                TaskFinished(task);
            };
            ozConnection.ShareCompletionHandlerEvent += shareHandler;

            Dictionary<string, object> stateInfo = new Dictionary<string, object>();
            stateInfo.Add("shareProperties", task.mDictionary);
            stateInfo.Add("shareId", task.mTaskId);
            await AddEditedRenditions(task.mTaskId, stateInfo);
            if (task.mDictionary.ContainsKey("OZ_ASSET_ID") && task.mDictionary["OZ_ASSET_ID"] != null)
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
