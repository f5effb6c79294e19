namespace CYNOTIA.Mgr.Services.SalesOrders.Core.Models;

/// <summary>
/// What ISalesOrderService.UpdateOrderProcessAsync changed: whether the order's own process changed,
/// and how many pick tickets and consolidations took the new process's settings.
/// </summary>
public sealed record UpdateOrderProcessOutcome(
    bool OrderProcessChanged,
    int PickTicketsUpdated,
    int ConsolidationsUpdated);
