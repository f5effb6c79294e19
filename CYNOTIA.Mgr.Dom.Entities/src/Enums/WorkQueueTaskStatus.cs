namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum WorkQueueTaskStatus
{
    /// <summary>
    /// Work is ready to be done and is available to be taken.
    /// When appropriate, the task is created with a Assigned User/Tablet identifier.
    /// </summary>
    Available,

    /// <summary>
    /// A user has reserved the task - prevents other users from taking it.
    /// </summary>
    Assigned,

    /// <summary>
    /// Work has started but not yet completed.
    /// </summary>
    InProcess,

    /// <summary>
    /// Work cannot proceed until something external is resolved.
    /// </summary>
    Hold,

    /// <summary>
    /// Work could not be completed. The work queue neither holds, reassigns nor deletes it.
    /// </summary>
    Failed
}
