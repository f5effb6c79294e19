/*
 * Obsolete origin sources, with the same names and values 0 to 3 as WorkQueueTaskCreatedSource.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete("This is used for WMS Fusion only and will be going away after the app transition.")]
public enum QueueItemSource
{
    Web,
    Tablet,
    Api,
    System
}
