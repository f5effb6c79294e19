/*
 * Cycle count states; None is 0, so unset fields read as None.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum CycleCountStatus
{
    None,
    NeedsCount,
    PendingApproval,
}
