/*
 * Batch states 0 to 3, with Error set apart at 99.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PrintJobBatchStatus
{
    Paused,
    Ready,
    InProgress,
    Completed,
    Error = 99
}
