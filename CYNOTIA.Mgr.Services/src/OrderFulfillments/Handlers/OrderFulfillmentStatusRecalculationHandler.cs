/*
 * Reacts to an OrderFulfillmentStateChangedEvent published through Mediator by gathering the
 * fulfillment ids named in the event's changes and asking the order fulfillment service to
 * recalculate every status for them in one call. If no change carries a fulfillment id, the
 * service is not called.
 */
using Mediator;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Handlers;

public sealed class OrderFulfillmentStatusRecalculationHandler : INotificationHandler<OrderFulfillmentStateChangedEvent>
{
    private IOrderFulfillmentService _orderFulfillmentService;

    public OrderFulfillmentStatusRecalculationHandler(IOrderFulfillmentService orderFulfillmentService)
    {
        _orderFulfillmentService = orderFulfillmentService;
    }

    public async ValueTask Handle(
        OrderFulfillmentStateChangedEvent evt,
        CancellationToken            cancellationToken)
    {
        // Changes without a FulfillmentId are dropped and repeated ids collapse, so ids [A, null,
        // A, B] become [A, B].
        var fulfillmentIds = evt.Changes
                                .Where(c => c.FulfillmentId.HasValue)
                                .Select(c => c.FulfillmentId!.Value)
                                .Distinct()
                                .ToArray();

        if (fulfillmentIds.Length == 0)
        {
            return;
        }

        await _orderFulfillmentService.RecalculateAllStatusesForFulfillmentsAsync(fulfillmentIds)
                                      .ConfigureAwait(false);
    }
}
