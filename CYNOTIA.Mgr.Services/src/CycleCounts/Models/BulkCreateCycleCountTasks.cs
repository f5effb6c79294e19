/*
 * Describes a bulk request to create cycle-count tasks for a set of entity ids, whose kind is
 * given by Type, along with the task settings to apply.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.CycleCounts.Enums;

namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

public class BulkCreateCycleCountTasks
{
    public BulkCreateCycleCountTasksType Type { get; set; }
    public IEnumerable<int> EntityIds { get; set; }

    public int? DeviceId { get; set; }
    public int Priority { get; set; }
    public string Group { get; set; }
    public WorkQueueTaskCreatedSource CreatedSource { get; set; }
    public string UpdatedBy { get; set; }

    public bool Hold { get; set; }

    /// <summary>
    /// Defaults give priority 10 and System as the source, and set empty strings and an empty id
    /// list, so none of these start null.
    /// </summary>
    public BulkCreateCycleCountTasks()
    {
        EntityIds = new List<int>();
        Priority = 10;
        CreatedSource = WorkQueueTaskCreatedSource.System;
        UpdatedBy = string.Empty;
        Group = string.Empty;
    }
}
