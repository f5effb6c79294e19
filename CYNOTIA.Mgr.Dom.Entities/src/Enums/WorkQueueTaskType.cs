/*
 * Task kinds: CycleCount 0 and Replenishment 1, as in QueueOperation.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum WorkQueueTaskType
{
    CycleCount,
    Replenishment
}
