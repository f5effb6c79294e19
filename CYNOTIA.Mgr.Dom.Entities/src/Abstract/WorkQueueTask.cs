using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

/// <summary>
/// New tasks start with a priority of 10 and a request count of 0.
/// </summary>
public abstract class WorkQueueTask : KeyedBaseEntity
{
    public WorkQueueTask() : base()
    {
        // For example, a task with priority 5 would be expected to surface ahead of one at the
        // default of 10.
        this.Priority = 10;
        this.RequestCount = 0;
    }

    public WorkQueueTaskType Type { get; set; }
    public WorkQueueTaskStatus Status { get; set; }
    public WorkQueueTaskCreatedSource CreatedSource { get; set; }

    /// <summary>
    /// Advisory queue hint. Lower numbers are expected to surface first once
    /// generic Work Queue prioritization is introduced; ties fall back to FIFO.
    /// </summary>
    public int Priority { get; set; }
    public int RequestCount { get; set; }
    public string? Group { get; set; }
    public int? DeviceId { get; set; }
    public Device Device { get; set; }
}
