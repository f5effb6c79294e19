/*
 * Pick progress states 0 to 4, in the same positions as PackStatus.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PickStatus
{
    NotPicked,
    PartiallyPicked,
    PickedWithShortPicks,
    Picked,
    Skipped
}
