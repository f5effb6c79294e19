/*
 * Marks a work-queue task as a cycle count when it is constructed, and ties it to a required
 * location plus an optional item and parent count.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class CycleCountTask : WorkQueueTask
{
    public CycleCountTask()
    {
        Type = WorkQueueTaskType.CycleCount;
    }

    public int LocationId { get; set; }
    public required Location Location { get; set; }

    public int? ItemMasterId { get; set; }
    public ItemMaster? ItemMaster { get; set; }

    public int? ParentCountId { get; set; }
    public CycleCountPerformed? ParentCount { get; set; }
}
