/*
 * Routing plan states, numbered implicitly from Planning at 0 to Cancelled at 6.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum FulfillmentRoutingPlanStatus
{
    Planning,
    Active,
    AwaitingTransfers,
    Consolidating,
    Complete,
    PartiallyFulfilled,
    Cancelled
}
