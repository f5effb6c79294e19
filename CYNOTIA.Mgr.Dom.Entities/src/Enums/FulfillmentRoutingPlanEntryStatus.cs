/*
 * Plan entry states, from Pending at 0 to Cancelled at 5, in declaration order.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum FulfillmentRoutingPlanEntryStatus
{
    Pending,
    InProgress,
    Complete,
    Shorted,
    Rerouted,
    Cancelled
}
