/*
 * Routing plan entry roles, numbered 0 through 2 in declaration order.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum FulfillmentRoutingPlanEntryRole
{
    DirectFulfillment,
    TransferSource,
    HubConsolidation
}
