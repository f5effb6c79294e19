/*
 * A fulfillable order of type TransferOrder that may name a source facility, a destination
 * facility and the routing plan entry it came from; all three links are optional.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class TransferOrder : FulfillableOrder
{
    public Guid? SourceFacilityId { get; set; }
    public Facility? SourceFacility { get; set; }

    public Guid? DestinationFacilityId { get; set; }
    public Facility? DestinationFacility { get; set; }

    public Guid? OriginatingPlanEntryId { get; set; }
    public FulfillmentRoutingPlanEntry? OriginatingPlanEntry { get; set; }

    public TransferOrder()
    {
        Type = OrderType.TransferOrder;
    }
}
