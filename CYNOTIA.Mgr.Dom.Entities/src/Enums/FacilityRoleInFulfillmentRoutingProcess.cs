/*
 * Facility role in routing; Any is 0 and therefore the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum FacilityRoleInFulfillmentRoutingProcess
{
    Any,
    Hub,
    Spoke
}
