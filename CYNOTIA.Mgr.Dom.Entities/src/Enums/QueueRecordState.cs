/*
 * Obsolete record states: NotStarted 0, which is the default, and InProcess 1.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete("This is used for WMS Fusion only and will be going away after the app transition.")]
public enum QueueRecordState
{
    NotStarted,
    InProcess
}
