/*
 * Sales order operations on existing orders: lookup by order number and client, line edits, order
 * process changes, pick-ticket and fulfillment workflow steps, notes, custom fields, status
 * recalculation and deletion. Most members key on the order's Guid and take an optional updatedBy
 * name. Every member returns its result wrapped in ErrorOr, so a failure arrives as errors rather
 * than as the expected value.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;
using CYNOTIA.Mgr.Services.SalesOrders.Core.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.SalesOrders.Core;

public interface ISalesOrderService
{
    /// <summary>
    /// Both lookups take the client together with the order number; the number alone does not
    /// identify the order here.
    /// </summary>
    Task<ErrorOr<bool>> OrderExistsAsync(string orderNumber, string client);
    Task<ErrorOr<Guid>> GetOrderIdFromNumberAsync(string orderNumber, string client);
    /// <summary>
    /// Line edits are keyed by the line's own Guid, not the order id.
    /// </summary>
    Task<ErrorOr<Success>> UpdateOrderLineAsync(AddOrUpdateSalesOrderLineBase data, Guid lineId);
    Task<ErrorOr<Success>> UpdateCustomOrderLineAsync(UpdateCustomOrderLine data, Guid lineId);

    /// <summary>
    /// Outcome status for <see cref="UpdateOrderProcessAsync"/>. Reported on
    /// the tablet side as a toast — the caller doesn't switch on the value
    /// beyond success/failure, but the diagnostic flag still flows back
    /// in case we ever want to display "updated N pick tickets" later.
    /// </summary>
    Task<ErrorOr<UpdateOrderProcessOutcome>> UpdateOrderProcessAsync(
        Guid orderId,
        Guid orderProcessId,
        bool applyToEligiblePickTickets,
        bool applyToEligibleConsolidations,
        string? updatedBy);
    Task<ErrorOr<Success>> ClearOrderProcessAsync(Guid orderId, string? updatedBy);
    Task<ErrorOr<Success>> RemovePickTicketsFromBatchesAsync(Guid orderId, string? updatedBy);
    Task<ErrorOr<Success>> HoldPickTicketsAsync(Guid orderId, string? updatedBy);
    Task<ErrorOr<Success>> ReleasePickTicketsAsync(Guid orderId, string? updatedBy);
    /// <summary>
    /// When resetPacks is true, the reset also covers packs; it defaults to false.
    /// </summary>
    Task<ErrorOr<Success>> ResetPickTicketPicksAsync(Guid orderId, string? updatedBy, bool resetPacks = false);
    /// <summary>
    /// Works like the order-wide reset, but acts on one pick ticket addressed by its own Guid.
    /// </summary>
    Task<ErrorOr<Success>> ResetSinglePickTicketPicksAsync(Guid pickTicketId, string? updatedBy, bool resetPacks = false);
    Task<ErrorOr<Success>> ResetOrderFulfillmentPacksAsync(Guid orderId, string? updatedBy);
    Task<ErrorOr<Success>> ResetSingleOrderFulfillmentPacksAsync(Guid fulfillmentId, string? updatedBy);
    /// <summary>
    /// The target is a cart id here, whereas the unpick variant below takes a location id and an
    /// allocateOrder flag.
    /// </summary>
    Task<ErrorOr<Success>> StagePickTicketsToCartAsync(Guid orderId, int cartId, bool removeFromBatch, string? updatedBy);
    Task<ErrorOr<Success>> UnpickPickTicketsToLocationAsync(Guid orderId, bool removeFromBatch, int locationId, bool allocateOrder, string? updatedBy);
    Task<ErrorOr<Success>> AssignPickTicketsToDeviceAsync(Guid orderId, int deviceId, string? updatedBy);
    Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid orderId, string? updatedBy);
    Task<ErrorOr<Success>> HoldOrderFulfillmentsAsync(Guid orderId, string? updatedBy);
    Task<ErrorOr<Success>> ReleaseOrderFulfillmentsAsync(Guid orderId, string? updatedBy);
    Task<ErrorOr<Success>> CompleteAsync(Guid orderId, string? updatedBy);
    Task<ErrorOr<Success>> ChangeSequenceAsync(Guid orderId, int sequence, string? updatedBy);
    /// <summary>
    /// Unlike most members, the note and custom-field methods take a non-nullable updatedBy.
    /// </summary>
    Task<ErrorOr<Success>> SetNoteAsync(Guid orderId, string notes, string updatedBy);
    
    /// <summary>
    /// The value comes before the custom field name, so positional callers must keep that order.
    /// </summary>
    Task<ErrorOr<Success>> SetCustomFieldAsync(Guid orderId, string value, string customField, string updatedBy);
    Task<ErrorOr<Success>> ClearCustomFieldAsync(Guid orderId, string customField, string updatedBy);
    
    Task<ErrorOr<Success>> RecalculateAllStatusesAsync(Guid orderId);
    
    /// <summary>
    /// Batch form of the status recalculation, taking many order ids in one call.
    /// </summary>
    Task<ErrorOr<Success>> RecalculateAllStatusesForOrdersAsync(IEnumerable<Guid> orderIds);
    
    // Delete operations
    Task<ErrorOr<Success>> DeleteAsync(string orderNumber, string client, bool archive = true);
    /// <summary>
    /// Every DeleteAsync overload defaults archive to true, so a caller must pass false explicitly
    /// to skip archiving.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(Guid orderId, bool archive = true);
    Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> orderIds, bool archive = true);
    /// <summary>
    /// Only this overload takes a SalesOrderArchiveReason.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> orderIds, SalesOrderArchiveReason reason, bool archive = true);
    /// <summary>
    /// Line deletes take line Guids directly and have no archive flag.
    /// </summary>
    Task<ErrorOr<Success>> DeleteLineAsync(Guid orderLineId);
    Task<ErrorOr<Success>> DeleteLineAsync(IEnumerable<Guid> orderLineIds);
    /// <summary>
    /// Pick tickets and fulfillments can be deleted either by order number, client and ticket or
    /// fulfillment number, or by order id plus a set of ids with an optional deletedBy.
    /// </summary>
    Task<ErrorOr<Success>> DeletePickTicketAsync(string orderNumber, int ticketNumber, string client);
    Task<ErrorOr<Success>> DeletePickTicketsAsync(Guid orderId, IEnumerable<Guid> pickTicketIds, string? deletedBy = null);
    Task<ErrorOr<Success>> DeleteFulfillmentAsync(string orderNumber, int fulfillmentNumber, string client);
    Task<ErrorOr<Success>> DeleteFulfillmentsAsync(Guid orderId, IEnumerable<Guid> fulfillmentIds, string? deletedBy = null);
}
