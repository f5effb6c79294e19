/*
 * Order subtype that adds a ship-by deadline, a shipped timestamp, an optional shipment-details
 * link and a routing plan. It also adds a list of fulfillments, which the constructor starts as an
 * empty list.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

public abstract class FulfillableOrder : Order
{
    public FulfillableOrder() : base()
    {
        this.OrderFulfillments = new List<OrderFulfillment>();
    }

    public DateTime? ShipByUtc { get; set; }
    public DateTime? ShippedUtc { get; set; }

    public Guid? ShipmentDetailsId { get; set; }
    public ShipmentDetails ShipmentDetails { get; set; }
    public List<OrderFulfillment> OrderFulfillments { get; set; }
    public FulfillmentRoutingPlan FulfillmentRoutingPlan { get; set; }
}
