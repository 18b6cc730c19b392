namespace PSExpress.Pages.SharePagesCollection
{
    /// <summary>
    /// PSXNone means no save or share is pending.
    /// </summary>
    public enum PendingTaskRunningType
    {
        PSXSave,
        PSXShare,
        PSXNone,
    }

    /// <summary>
    /// Represents all the tasks our SharePage accomplishes.
    /// </summary>
    public enum TaskType
    {
        PSXSave,
        PSXShare
    }
}
