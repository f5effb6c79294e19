/*
 * LPN container kinds, numbered from Tote at 0 to Parcel at 4.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LpnType
{
    Tote,
    Cart,
    Compartment,
    Pallet,
    Parcel
}
