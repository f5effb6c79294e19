/*
 * LPN activity states, from Pending at 0 to Cancelled at 3.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LpnActivityStatus
{
    Pending,
    InProgress,
    Complete,
    Cancelled
}
