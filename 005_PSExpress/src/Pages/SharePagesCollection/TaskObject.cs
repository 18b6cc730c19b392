using System;
using System.Collections.Generic;
using Windows.Foundation.Collections;

namespace PSExpress.Pages.SharePagesCollection
{
    public class TaskObject
    {
        /// <summary>
        /// Holds the destination key for this share task; it stays null until the caller sets it.
        /// </summary>
        public String mShareDestination = null;

        /// <summary>
        /// Identifies the task; PendingTaskStateObject carries the same kind of id so the two
        /// records can be matched up.
        /// </summary>
        public String mTaskId = null;

        // to keep track if user has selected not to show notification for this task
        public bool doNotShowNotification = false;

        // true if the taskResult need to be skipped. This is set true when user
        // has been logged out while uploading previous tasks.
        public bool skipThisAsTheUserHasLoggedOut = false;
        
        // This is used to share data / properties with the estimateSize function using winrt::IPropertySet will result in crash
        public IDictionary<String, String> mDictionary = null;
    }
}
