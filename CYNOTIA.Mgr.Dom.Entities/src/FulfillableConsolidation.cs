/*
 * A pick-ticket consolidation whose constructor fixes its type to Fulfillable; it can link to a
 * packing process and groups order fulfillments.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class FulfillableConsolidation : PickTicketConsolidation
{
    public FulfillableConsolidation()
    {
        Type = PickTicketConsolidationType.Fulfillable;
        OrderFulfillments = [];
    }

    public Guid? PackingProcessId { get; set; }
    public PackingProcess? PackingProcess { get; set; }

    public List<OrderFulfillment> OrderFulfillments { get; set; }
}
