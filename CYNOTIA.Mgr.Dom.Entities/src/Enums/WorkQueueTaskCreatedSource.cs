/*
 * Task creation sources from Web at 0 to System at 3, matching QueueItemSource.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum WorkQueueTaskCreatedSource
{
    Web,
    Tablet,
    Api,
    System
}
