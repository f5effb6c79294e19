/*
 * NotSet is 0, so an unassigned field reads as NotSet, not None.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LegacyShipmentType
{
    NotSet,
    None, //default
    LocalPickup,
    PreGeneratedLabel,
    PerBoxLabel,
    PackslipOnly
}
