/*
 * LPN states; Available is 0, so new values default to Available.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LpnStatus
{
    Available,
    InUse,
    InTransit,
    OnHold,
    Damaged,
    Retired
}
