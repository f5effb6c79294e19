/*
 * Obsolete queue operations, matching WorkQueueTaskType: CycleCount 0, Replenishment 1.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete("This is used for WMS Fusion only and will be going away after the app transition.")]
public enum QueueOperation
{
   CycleCount,
   Replenishment
}
