using System;
using System.Collections.Generic;

namespace PSExpress.Pages.SharePagesCollection
{
    /// <summary>
    /// Per-task state for a share that has not finished yet, keyed by mTaskId.
    /// </summary>
    public class PendingTaskStateObject
    {
        
        /// <summary>
        /// Stays null until it is set; code that compares it against the run order has to allow for
        /// that.
        /// </summary>
        public String mTaskId = null;

        // This is used to share data / properties with the estimateSize function
        // using winrt::IMap<winrt::hstring, winrt::IInspectable>(winrt::single_threaded_map<winrt::hstring, winrt::IInspectable>()) will result in crash
        public IDictionary<String, String> mProperties = null;

        // In order to keep track of the tasks run sequence, keep TasksId in this object
        // so that we can compare it against the Order which keeps tasks in the execeution sequence
        //http://blogs.msdn.com/b/oldnewthing/archive/2014/12/15/10581995.aspx
        public IDictionary<String, Object> mDictionary = null;
    }
}
