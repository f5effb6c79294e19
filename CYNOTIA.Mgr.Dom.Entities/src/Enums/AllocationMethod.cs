/*
 * Obsolete allocation methods numbered 0 to 6, then 8, 9 and 11, skipping 7 and 10.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete]
public enum AllocationMethod
{
    HostDefined,
    HomeLocation,
    Inventory,
    MinimumGrabs,
    Area,
    Inventory_Cases,
    Area_Cases,
    InventoryPickSequence = 8,
    AreaPickSequence,
    ShipDateTime = 11
}
