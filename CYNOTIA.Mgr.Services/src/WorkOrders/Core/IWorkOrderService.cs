using ErrorOr;
using CYNOTIA.Mgr.Services.WorkOrders.Core.Models;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.WorkOrders.Core;

/// <summary>
/// Core work order operations. Orders are found either by order number together with a client, or
/// by Guid id. An order number alone is not enough to identify an order, since the same number may
/// exist under different clients.
/// </summary>
public interface IWorkOrderService
{
    /// <summary>
    /// Returns whether an order with a given order number exists within a specific client context.
    /// </summary>
    Task<ErrorOr<bool>> OrderExistsAsync(string orderNumber, string client);

    /// <summary>Lists the available work order lines for a facility.</summary>
    Task<IReadOnlyList<AvailableWorkOrderLine>> GetAvailableKitLinesAsync(Guid facilityId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the order ID for an order number and client context.
    /// </summary>
    Task<ErrorOr<Guid>> GetOrderIdFromNumberAsync(string orderNumber, string client);

    /// <summary>
    /// Updates order line fields supplied by the request.
    /// </summary>
    Task<ErrorOr<Success>> UpdateOrderLineAsync(AddOrUpdateWorkOrderLineBase data, Guid lineId);

    /// <summary>
    /// Changes the scheduling sequence of a work order.
    /// </summary>
    Task<ErrorOr<Success>> ChangeSequenceAsync(Guid orderId, int sequence, string updatedBy);

    /// <summary>
    /// Updates the notes on a work order.
    /// </summary>
    Task<ErrorOr<Success>> SetNoteAsync(Guid orderId, string notes, string updatedBy);

    /// <summary>
    /// Sets a named custom field on a work order.
    /// </summary>
    Task<ErrorOr<Success>> SetCustomFieldAsync(Guid orderId, string value, string customField, string updatedBy);

    /// <summary>
    /// Clears a named custom field on a work order.
    /// </summary>
    Task<ErrorOr<Success>> ClearCustomFieldAsync(Guid orderId, string customField, string updatedBy);

    /// <summary>
    /// Recalculates the statuses of a work order.
    /// </summary>
    Task<ErrorOr<Success>> RecalculateAllStatusesAsync(Guid orderId);

    /// <summary>
    /// Batch form of RecalculateAllStatusesAsync. It returns a single Success or error for the
    /// whole set, so a caller cannot tell from the result which order failed.
    /// </summary>
    Task<ErrorOr<Success>> RecalculateAllStatusesForOrdersAsync(IEnumerable<Guid> orderIds);

    /// <summary>
    /// Deletes a work order by order number and client context.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(string orderNumber, string client);

    /// <summary>
    /// Deletes a work order by order ID.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(Guid orderId);

    /// <summary>
    /// Deletes multiple work orders.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> orderIds);

    /// <summary>
    /// Deletes a single work order line by its id. Unlike the order deletes, there is no
    /// number-and-client overload, so the caller must already hold the line's Guid.
    /// </summary>
    Task<ErrorOr<Success>> DeleteLineAsync(Guid orderLineId);

    /// <summary>
    /// Batch form of the single-line delete. It yields one result for the whole set of line ids.
    /// </summary>
    Task<ErrorOr<Success>> DeleteLineAsync(IEnumerable<Guid> orderLineIds);

    /// <summary>Deletes a pick ticket by order number and ticket number within a client context.</summary>
    Task<ErrorOr<Success>> DeletePickTicketAsync(string orderNumber, int ticketNumber, string client);

    /// <summary>Deletes multiple pick tickets of an order by ID.</summary>
    Task<ErrorOr<Success>> DeletePickTicketsAsync(Guid orderId, IEnumerable<Guid> pickTicketIds, string deletedBy = null);
}
