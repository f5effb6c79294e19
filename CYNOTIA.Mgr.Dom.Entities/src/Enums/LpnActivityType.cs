/*
 * LPN activity kinds: Picking 0, Packing 1, Assembling 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LpnActivityType
{
    Picking,
    Packing,
    Assembling
}
