/*
 * Places one facility into one routing process with a priority number and a role. Both navigations
 * start null, so only the Guid keys are set until the related rows are loaded or assigned.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class FulfillmentRoutingFacilityPriority : Cmn.Dom.Entities.UniqueKeyedBaseEntity
{
    public FulfillmentRoutingFacilityPriority()
    {
        Facility = null;
        FulfillmentRoutingProcess = null;
    }

    public int Priority { get; set; }
    public FacilityRoleInFulfillmentRoutingProcess Role { get; set; }

    public Guid FacilityId { get; set; }
    public Facility Facility { get; set; }

    public Guid FulfillmentRoutingProcessId { get; set; }
    public FulfillmentRoutingProcess FulfillmentRoutingProcess { get; set; }
}
