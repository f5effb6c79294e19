/*
 * Carries out the commands for sales orders: looking up orders and their IDs, editing lines,
 * assigning or clearing an order process, completing orders, editing order fields, recalculating
 * statuses, and deleting orders, lines and pick tickets. Many methods pass straight to generic
 * core helpers with SalesOrder as the type argument. The rest load tracked entities from the
 * shared context, change them in memory and persist them with one SaveChangesAsync call.
 * Completion and bulk deletion first check pick ticket lines for active picks and refuse the order
 * if one is found. Both then publish an event: completion publishes after saving, and deletion
 * publishes before removing the rows.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.OrderLines.Validation;
using CYNOTIA.Mgr.Services.OrderProcesses;
using CYNOTIA.Mgr.Services.Orders;
using CYNOTIA.Mgr.Services.SalesOrders.Core.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.SalesOrders.Core;

/// <summary>
/// Default implementation of ISalesOrderService: the order, line and delete commands here, the
/// pick ticket commands in SalesOrderService.PickTickets.cs and the fulfillment commands in
/// SalesOrderService.Fulfillments.cs. A missing updatedBy is accepted; the stored UpdatedBy is then
/// left as it was.
/// </summary>
public partial class SalesOrderService : OrderCommandServiceBase, ISalesOrderService
{
    private readonly IInventoryService _inventoryService;

    /// <summary>
    /// Hands five dependencies to OrderCommandServiceBase and keeps only the inventory service
    /// itself.
    /// </summary>
    public SalesOrderService(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IOrderProcessService orderProcessService,
        IClientService clientService,
        IPublisher publisher,
        IInventoryService inventoryService)
        : base(db, appSettingsService, orderProcessService, clientService, publisher)
    {
        _inventoryService = inventoryService;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<bool>> OrderExistsAsync(string orderNumber, string client)
    {
        // The SalesOrder type argument keeps the lookup to sales orders, so the same number under
        // another order type does not count.
        return await OrderExistsCoreAsync<SalesOrder>(orderNumber, client).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> GetOrderIdFromNumberAsync(string orderNumber, string client)
    {
        return await GetOrderIdAsync<SalesOrder>(orderNumber, client).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UpdateOrderLineAsync(AddOrUpdateSalesOrderLineBase data, Guid lineId)
    {
        // Returning a validation error here means the data fields below are never read from a null
        // reference.
        if (data is null)
        {
            return Error.Validation("General.Validation", "Order line data can't be null.");
        }

        // The line number, quantity, notes, external ID and colours all go to the shared helper,
        // which looks up and changes the line. Custom fields such as description and amount are
        // not part of this path.
        return await UpdateItemLineCoreAsync<SalesOrder>(lineId, data.LineNumber, data.Quantity, data.Notes, data.ExternalId, data.BgColor, data.FgColor).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UpdateCustomOrderLineAsync(UpdateCustomOrderLine data, Guid lineId)
    {
        if (data is null)
        {
            return Error.Validation("General.Validation", "Order line data can't be null.");
        }

        // The `Order is SalesOrder` filter means a custom line ID that belongs to another order
        // type returns NotFound.
        var line = await _db.CustomOrderLines
            .FirstOrDefaultAsync(l => l.Id == lineId && l.Order is SalesOrder)
            .ConfigureAwait(false);

        if (line is null)
        {
            return Error.NotFound("General.NotFound", "Could not find order line.");
        }

        // The proposed line number and quantity are checked against the current line before any
        // field is written. A failed check returns its errors unchanged and leaves the entity
        // untouched.
        var lineCheck = await CheckLineChangeAsync(line, data.LineNumber, data.Quantity).ConfigureAwait(false);
        if (lineCheck.IsError)
        {
            return lineCheck.Errors;
        }

        // This check runs after the line check. When both fail, only the line check errors are
        // returned.
        if (string.IsNullOrWhiteSpace(data.Description))
        {
            return OrderLineInvariantErrors.CustomDescriptionRequired;
        }

        // Only the line number falls back to the stored value when it is omitted. Quantity, notes,
        // external ID and colours are overwritten even with null.
        line.LineNumber = data.LineNumber ?? line.LineNumber;
        line.Quantity = data.Quantity;
        line.Description = data.Description;
        // Amount and currency fall back separately. For example, if no amount and a currency of
        // "EUR" arrive for a line that holds 1250 minor units in "USD", the result is Money(1250,
        // "EUR"): the minor units are kept and only the currency is relabelled. With no amount and
        // no stored AmountDelta, the minor units become 0.
        line.AmountDelta = new Money(
            data.Amount.HasValue ? ToMinorUnits(data.Amount.Value) : line.AmountDelta?.MinorUnits ?? 0,
            data.Currency ?? line.AmountDelta?.Currency ?? string.Empty);
        line.Notes = data.Notes;
        line.ExternalId = data.ExternalId;
        line.BgColor = data.BgColor;
        line.FgColor = data.FgColor;
        line.UpdatedDateTime = DateTime.UtcNow;

        // Every field change above is written in this one save.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<UpdateOrderProcessOutcome>> UpdateOrderProcessAsync(
        Guid orderId,
        Guid orderProcessId,
        bool applyToEligiblePickTickets,
        bool applyToEligibleConsolidations,
        string? updatedBy)
    {
        // The order is loaded tracked, so the assignments below are saved by the SaveChangesAsync
        // at the end.
        var order = await _db.SalesOrders.FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // The process is resolved by ID and restricted to the Fulfillable type. Any resolution
        // error, such as a missing ID, is returned before the order is modified.
        var resolved = await ResolveOrderProcessAsync(new NameOrIdData<Guid>(orderProcessId), OrderProcessType.Fulfillable).ConfigureAwait(false);
        if (resolved.IsError)
        {
            return resolved.Errors;
        }

        // The cast relies on the resolver having matched the Fulfillable type requested above.
        var orderProcess = (FulfillableOrderProcess)resolved.Value;
        // This is computed before the assignment, so the outcome reports whether the process
        // actually changed. Passing the current process still touches the order and still updates
        // eligible tickets and consolidations.
        var orderProcessChanged = order.OrderProcessId != orderProcess.Id;
        order.OrderProcessId = orderProcess.Id;
        Touch(order, updatedBy);

        // Eligible pick tickets are the ones nobody has started: Available, off any batch and not
        // on a device. They take the process's picking and allocation processes.
        var pickTickets = new List<PickTicket>();
        // When the flag is false the list stays empty, and the outcome reports zero tickets.
        if (applyToEligiblePickTickets)
        {
            pickTickets = await _db.PickTickets
                .Where(pt => pt.OrderId == orderId
                             && pt.Status == PickTicketStatus.Available
                             && pt.BatchId == null
                             && !pt.PickTicketLines.Any(ptl => ptl.PickActive))
                .ToListAsync()
                .ConfigureAwait(false);

            foreach (var pickTicket in pickTickets)
            {
                // The process IDs are copied directly onto each eligible ticket, replacing
                // whatever was assigned there.
                pickTicket.PickingProcessId = orderProcess.PickingProcessId;
                pickTicket.AllocationProcessId = orderProcess.AllocationProcessId;
                pickTicket.UpdatedDateTime = DateTime.UtcNow;
            }
        }

        // Eligible consolidations are the ones not yet packing or finished; they take the
        // process's packing process.
        var consolidations = new List<FulfillableConsolidation>();
        // When the flag is false the list stays empty, and the outcome reports zero
        // consolidations.
        if (applyToEligibleConsolidations)
        {
            consolidations = await _db.FulfillableConsolidations
                .Where(fc => fc.OrderId == orderId
                             && (fc.Status == PickTicketConsolidationStatus.Draft
                                 || fc.Status == PickTicketConsolidationStatus.Available
                                 || fc.Status == PickTicketConsolidationStatus.OnHold))
                .ToListAsync()
                .ConfigureAwait(false);

            foreach (var consolidation in consolidations)
            {
                consolidation.PackingProcessId = orderProcess.PackingProcessId;
                consolidation.UpdatedDateTime = DateTime.UtcNow;
            }
        }

        // The order, the pick tickets and the consolidations are committed together in this single
        // save.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // For example, reassigning the same process with two eligible tickets and the
        // consolidation flag off returns (false, 2, 0).
        return new UpdateOrderProcessOutcome(orderProcessChanged, pickTickets.Count, consolidations.Count);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ClearOrderProcessAsync(Guid orderId, string? updatedBy)
    {
        var order = await _db.SalesOrders.FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // Only the order's reference is cleared. Pick tickets and consolidations keep the picking,
        // allocation and packing processes they were given earlier.
        order.OrderProcessId = null;
        Touch(order, updatedBy);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> CompleteAsync(Guid orderId, string? updatedBy)
    {
        var order = await _db.SalesOrders.FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // Completion is idempotent. An order that is already Complete returns success without a
        // new timestamp, history log or event.
        if (order.Status == OrderStatus.Complete)
        {
            return Result.Success;
        }

        // This looks at every line on every pick ticket of the order. One line with PickActive set
        // blocks completion of the whole order.
        if (await _db.PickTicketLines.AnyAsync(ptl => ptl.PickTicket!.OrderId == orderId && ptl.PickActive).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"Order {order.OrderNumber} has active picks.");
        }

        order.Status = OrderStatus.Complete;
        order.CompletedUtc = DateTime.UtcNow;
        Touch(order, updatedBy);
        // The history log is added to the same unit of work, so it is saved together with the
        // status change.
        AddHistoryLog(order.OrderNumber, HistoryLogRecordType.OrderComplete, updatedBy, order);

        // Saving before publishing means handlers of the completed event see the committed status.
        // If publishing fails, the order still stays Complete.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        await _publisher.Publish(new SalesOrderCompletedEvent(order.Id)).ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ChangeSequenceAsync(Guid orderId, int sequence, string? updatedBy)
    {
        return await ChangeSequenceCoreAsync<SalesOrder>(orderId, sequence, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> SetNoteAsync(Guid orderId, string notes, string updatedBy)
    {
        return await SetNoteCoreAsync<SalesOrder>(orderId, notes, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> SetCustomFieldAsync(Guid orderId, string value, string customField, string updatedBy)
    {
        return await SetCustomFieldCoreAsync<SalesOrder>(orderId, value, customField, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ClearCustomFieldAsync(Guid orderId, string customField, string updatedBy)
    {
        return await ClearCustomFieldCoreAsync<SalesOrder>(orderId, customField, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> RecalculateAllStatusesAsync(Guid orderId)
    {
        // The single-order and multi-order recalculations use the same core routine and differ
        // only in the flag passed.
        return await RecalculateStatusesCoreAsync([orderId], false).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> RecalculateAllStatusesForOrdersAsync(IEnumerable<Guid> orderIds)
    {
        return await RecalculateStatusesCoreAsync(orderIds, true).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteAsync(string orderNumber, string client, bool archive = true)
    {
        var orderId = await GetOrderIdAsync<SalesOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        // The order number is resolved to an ID under the given client. A lookup error is returned
        // before any delete work starts.
        return await DeleteAsync([orderId.Value], SalesOrderArchiveReason.Manual, archive).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteAsync(Guid orderId, bool archive = true)
    {
        // Each public overload deletes with the Manual archive reason.
        return await DeleteAsync([orderId], SalesOrderArchiveReason.Manual, archive).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> orderIds, bool archive = true)
    {
        return await DeleteAsync(orderIds, SalesOrderArchiveReason.Manual, archive).ConfigureAwait(false);
    }

    /// <summary>
    /// Refused as a whole when an order is missing or has a pick being worked on a device. The
    /// SalesOrdersDeletingEvent carries a snapshot of each order and goes out before the rows are
    /// deleted, so archive listeners can still read them; the order and everything under it (lines,
    /// pick tickets, consolidations, fulfillments) is then deleted in one save.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> orderIds, SalesOrderArchiveReason reason, bool archive = true)
    {
        // Duplicates are removed so that the count check below compares like with like. For
        // example, IDs [A, A, B] become [A, B], and two loaded orders then match. A null
        // collection is treated as empty and gets the validation error.
        var ids = orderIds?.Distinct().ToList() ?? [];
        if (ids.Count == 0)
        {
            return Error.Validation("General.Validation", "Specify at least one order to delete.");
        }

        // The orders are read untracked into plain projections so their values outlive the row
        // removal below. Casting Quantity to int? lets Sum return null for an order without lines,
        // which `?? 0` then turns into zero.
        var orders = await _db.SalesOrders
            .AsNoTracking()
            .Where(o => ids.Contains(o.Id))
            .Select(o => new
            {
                o.Id,
                o.OrderNumber,
                o.ExternalId,
                o.ExternalSystem,
                o.PlacedUtc,
                o.InProgressUtc,
                o.CompletedUtc,
                o.CustomField1,
                o.CustomField2,
                o.CustomField3,
                o.CustomField4,
                o.CustomField5,
                TotalLines = o.OrderLines.Count,
                TotalQuantity = o.OrderLines.Sum(l => (int?)l.Quantity) ?? 0,
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // A count mismatch means some distinct IDs matched no sales order. All unmatched IDs are
        // listed in the error and nothing is deleted.
        if (orders.Count != ids.Count)
        {
            var missing = ids.Except(orders.Select(o => o.Id));
            return Error.NotFound("General.NotFound", $"Could not find sales orders with the following IDs: {string.Join(", ", missing)}.");
        }

        // Only the first order found with an active pick is reported, even when several are
        // blocked.
        var activeOrderId = await _db.PickTicketLines
            .Where(ptl => ptl.PickActive && ids.Contains(ptl.PickTicket!.OrderId))
            .Select(ptl => (Guid?)ptl.PickTicket!.OrderId)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (activeOrderId is Guid activeId)
        {
            // `First` cannot fail here, because the active order's ID comes from ids and every ID
            // was confirmed as loaded above.
            return Error.Conflict("General.Conflict", $"Order {orders.First(o => o.Id == activeId).OrderNumber} has active picks.");
        }

        // The custom fields are left out of the snapshot; they are used only for the history logs
        // below.
        var snapshots = orders
            .Select(o => new SalesOrderArchiveSnapshot
            {
                OrderId = o.Id,
                OrderNumber = o.OrderNumber,
                SourceId = o.ExternalId,
                SourceSystem = o.ExternalSystem,
                TotalLines = o.TotalLines,
                TotalQuantity = o.TotalQuantity,
                PlacedUtc = o.PlacedUtc,
                InProgressUtc = o.InProgressUtc,
                CompletedUtc = o.CompletedUtc,
            })
            .ToList();

        await _publisher.Publish(new SalesOrdersDeletingEvent(snapshots, reason, archive)).ConfigureAwait(false);

        // The removal is driven by the deduplicated ID list, not by the loaded projections.
        await OrderGraphRemoval.RemoveOrdersAsync(_db, ids).ConfigureAwait(false);
        // Each deleted order gets an OrderDeleted history log. Its note reads "Archived: Manual"
        // for the manual overloads when archive is true, and it is null when archive is false.
        foreach (var order in orders)
        {
            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = HistoryLogRecordType.OrderDeleted,
                OrderNumber = order.OrderNumber,
                RecordDateTime = DateTime.UtcNow,
                DateTime1 = DateTime.UtcNow,
                Notes = archive ? $"Archived: {reason}" : null,
                CustomField1 = order.CustomField1,
                CustomField2 = order.CustomField2,
                CustomField3 = order.CustomField3,
                CustomField4 = order.CustomField4,
                CustomField5 = order.CustomField5?.ToString(),
            });
        }

        // The history logs are added before this save, so they are committed in the same call as
        // the removal.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteLineAsync(Guid orderLineId)
    {
        // The single line ID is wrapped in a collection and goes through the same core routine as
        // a bulk line delete.
        return await DeleteLinesCoreAsync<SalesOrder>([orderLineId]).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteLineAsync(IEnumerable<Guid> orderLineIds)
    {
        return await DeleteLinesCoreAsync<SalesOrder>(orderLineIds).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeletePickTicketAsync(string orderNumber, int ticketNumber, string client)
    {
        var orderId = await GetOrderIdAsync<SalesOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        // The Guid? projection makes a missing ticket come back as null instead of an empty Guid,
        // which the check below relies on.
        var pickTicketId = await _db.PickTickets
            .Where(pt => pt.OrderId == orderId.Value && pt.TicketNumber == ticketNumber)
            .Select(pt => (Guid?)pt.Id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (pickTicketId is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find pick ticket {ticketNumber} of order {orderNumber}.");
        }

        // No deleting user is passed when a ticket is deleted by order number and ticket number.
        return await DeletePickTicketsCoreAsync<SalesOrder>(orderId.Value, [pickTicketId.Value], null).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeletePickTicketsAsync(Guid orderId, IEnumerable<Guid> pickTicketIds, string? deletedBy = null)
    {
        return await DeletePickTicketsCoreAsync<SalesOrder>(orderId, pickTicketIds, deletedBy).ConfigureAwait(false);
    }
}
