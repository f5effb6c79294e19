/*
 * Facility kinds: Warehouse 0, which is the default, and Storefront 1.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum FacilityType
{
    Warehouse,
    Storefront
}
