/*
 * Runs work order commands and queries against ManagerContext, mostly by calling the generic order
 * helpers of OrderCommandServiceBase with WorkOrder as the type. Its own logic concerns production
 * runs: it reports kit lines with quantity still open, stops a line's quantity dropping below what
 * runs hold, and refuses to delete orders that have lines on a run. Calls that take an order
 * number and client resolve them to an id first through GetOrderIdAsync, and return any lookup
 * error unchanged.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.OrderProcesses;
using CYNOTIA.Mgr.Services.Orders;
using CYNOTIA.Mgr.Services.WorkOrders.Core.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Core;

/// <summary>
/// Default implementation of IWorkOrderService.
/// </summary>
public class WorkOrderService : OrderCommandServiceBase, IWorkOrderService
{
    public WorkOrderService(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IOrderProcessService orderProcessService,
        IClientService clientService,
        IPublisher publisher)
        : base(db, appSettingsService, orderProcessService, clientService, publisher)
    {
    }

    /// <inheritdoc />
    public async Task<ErrorOr<bool>> OrderExistsAsync(string orderNumber, string client)
    {
        return await OrderExistsCoreAsync<WorkOrder>(orderNumber, client).ConfigureAwait(false);
    }

    /// <summary>
    /// Kit and configurable-kit lines of the facility's work orders that are not complete, with the
    /// quantity not yet on a production run (runs of any status count); lines with nothing open are
    /// left out. Ordered by order number, then line number.
    /// </summary>
    public async Task<IReadOnlyList<AvailableWorkOrderLine>> GetAvailableKitLinesAsync(Guid facilityId, CancellationToken cancellationToken = default)
    {
        // The filter, projection and per-line run sum are translated into a single query. The
        // (int?) cast makes the sum null for lines with no runs, and ?? 0 turns that into 0.
        var lines = await _db.WorkOrders
            .AsNoTracking()
            .Where(wo => wo.FacilityId == facilityId && wo.Status != OrderStatus.Complete)
            .SelectMany(wo => wo.OrderLines.OfType<ItemOrderLine>(), (wo, l) => new { wo, l })
            .Where(x => x.l.ItemMasterId != null
                        && (x.l.FulfillmentTypeSnapshot == FulfillmentType.Kit || x.l.FulfillmentTypeSnapshot == FulfillmentType.KitConfigurable))
            .Select(x => new
            {
                OrderId = x.wo.Id,
                x.wo.OrderNumber,
                OrderLineId = x.l.Id,
                x.l.LineNumber,
                ItemMasterId = x.l.ItemMasterId!.Value,
                x.l.ItemMaster.ItemNumber,
                x.l.FulfillmentTypeSnapshot,
                x.l.SourceItemBomVersionId,
                x.l.Quantity,
                OnRuns = _db.ProductionRunLines.Where(p => p.OrderLineId == x.l.Id).Sum(p => (int?)p.Quantity) ?? 0,
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Open quantity is filtered and sorted in memory after the fetch. For example, Quantity 10
        // with runs of 4 and 3 gives OnRuns 7 and OpenQuantity 3; if runs total 10 or more, the
        // line is dropped.
        return lines
            .Where(l => l.Quantity - l.OnRuns > 0)
            .OrderBy(l => l.OrderNumber)
            .ThenBy(l => l.LineNumber)
            .Select(l => new AvailableWorkOrderLine(l.OrderId, l.OrderNumber, l.OrderLineId, l.LineNumber, l.ItemMasterId, l.ItemNumber,
                l.FulfillmentTypeSnapshot, l.SourceItemBomVersionId, l.Quantity, l.OnRuns, l.Quantity - l.OnRuns))
            .ToList();
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> GetOrderIdFromNumberAsync(string orderNumber, string client)
    {
        return await GetOrderIdAsync<WorkOrder>(orderNumber, client).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UpdateOrderLineAsync(AddOrUpdateWorkOrderLineBase data, Guid lineId)
    {
        // A null body returns a validation error instead of failing further down.
        if (data is null)
        {
            return Error.Validation("General.Validation", "Order line data can't be null.");
        }

        // The quantity of a line already on production runs can't go below what the runs hold.
        var onRuns = await _db.ProductionRunLines
            .Where(p => p.OrderLineId == lineId)
            .SumAsync(p => (int?)p.Quantity)
            .ConfigureAwait(false) ?? 0;

        // Runs of every production run on the line are summed, and an equal quantity is allowed:
        // with 6 on runs, quantity 6 passes and 5 is refused.
        if (data.Quantity < onRuns)
        {
            return Error.Conflict("General.Conflict", $"Order line quantity can't be less than the {onRuns} already on production runs.");
        }

        return await UpdateItemLineCoreAsync<WorkOrder>(lineId, data.LineNumber, data.Quantity, data.Notes, data.ExternalId, data.BgColor, data.FgColor).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ChangeSequenceAsync(Guid orderId, int sequence, string updatedBy)
    {
        return await ChangeSequenceCoreAsync<WorkOrder>(orderId, sequence, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> SetNoteAsync(Guid orderId, string notes, string updatedBy)
    {
        return await SetNoteCoreAsync<WorkOrder>(orderId, notes, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> SetCustomFieldAsync(Guid orderId, string value, string customField, string updatedBy)
    {
        return await SetCustomFieldCoreAsync<WorkOrder>(orderId, value, customField, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ClearCustomFieldAsync(Guid orderId, string customField, string updatedBy)
    {
        return await ClearCustomFieldCoreAsync<WorkOrder>(orderId, customField, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> RecalculateAllStatusesAsync(Guid orderId)
    {
        // Both recalculation entry points share RecalculateStatusesCoreAsync and differ only in
        // the flag passed.
        return await RecalculateStatusesCoreAsync([orderId], false).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> RecalculateAllStatusesForOrdersAsync(IEnumerable<Guid> orderIds)
    {
        return await RecalculateStatusesCoreAsync(orderIds, true).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteAsync(string orderNumber, string client)
    {
        // The number and client are resolved to an id first. A lookup error is returned as is, and
        // nothing is deleted.
        var orderId = await GetOrderIdAsync<WorkOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        return await DeleteAsync([orderId.Value]).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteAsync(Guid orderId)
    {
        return await DeleteAsync([orderId]).ConfigureAwait(false);
    }

    /// <summary>
    /// Refused as a whole when an order is missing, has a pick being worked on a device, or has lines
    /// on a production run. A sales order line that spawned the work order keeps its line but loses
    /// the link.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> orderIds)
    {
        // A null or empty list is refused. Distinct stops duplicate ids from failing the count
        // check below.
        var ids = orderIds?.Distinct().ToList() ?? [];
        if (ids.Count == 0)
        {
            return Error.Validation("General.Validation", "Specify at least one order to delete.");
        }

        var orders = await _db.WorkOrders
            .AsNoTracking()
            .Where(o => ids.Contains(o.Id))
            .Select(o => new { o.Id, o.OrderNumber })
            .ToListAsync()
            .ConfigureAwait(false);

        // Every id must exist, and the error lists each missing one.
        if (orders.Count != ids.Count)
        {
            var missing = ids.Except(orders.Select(o => o.Id));
            return Error.NotFound("General.NotFound", $"Could not find work orders with the following IDs: {string.Join(", ", missing)}.");
        }

        // Only the first order found with an active pick is named, but the whole batch is refused.
        var activeOrderId = await _db.PickTicketLines
            .Where(ptl => ptl.PickActive && ids.Contains(ptl.PickTicket!.OrderId))
            .Select(ptl => (Guid?)ptl.PickTicket!.OrderId)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (activeOrderId is Guid activeId)
        {
            return Error.Conflict("General.Conflict", $"Order {orders.First(o => o.Id == activeId).OrderNumber} has active picks.");
        }

        // Checked after active picks, so an order with both problems is reported for its picks.
        var onRunOrderId = await _db.ProductionRunLines
            .Where(p => ids.Contains(p.OrderLine.OrderId))
            .Select(p => (Guid?)p.OrderLine.OrderId)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (onRunOrderId is Guid runOrderId)
        {
            return Error.Conflict("General.Conflict", $"Work order {orders.First(o => o.Id == runOrderId).OrderNumber} has lines on a production run.");
        }

        // History rows are added after the graph removal, using order numbers read by the query at
        // the start. The single save that follows writes everything.
        await OrderGraphRemoval.RemoveOrdersAsync(_db, ids).ConfigureAwait(false);
        foreach (var order in orders)
        {
            AddHistoryLog(order.OrderNumber, HistoryLogRecordType.OrderDeleted, null, null);
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteLineAsync(Guid orderLineId)
    {
        return await DeleteLinesCoreAsync<WorkOrder>([orderLineId]).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteLineAsync(IEnumerable<Guid> orderLineIds)
    {
        return await DeleteLinesCoreAsync<WorkOrder>(orderLineIds).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeletePickTicketAsync(string orderNumber, int ticketNumber, string client)
    {
        var orderId = await GetOrderIdAsync<WorkOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        // The ticket is looked up within the resolved order, so a ticket number that belongs to
        // another order is not found.
        var pickTicketId = await _db.PickTickets
            .Where(pt => pt.OrderId == orderId.Value && pt.TicketNumber == ticketNumber)
            .Select(pt => (Guid?)pt.Id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (pickTicketId is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find pick ticket {ticketNumber} of order {orderNumber}.");
        }

        // Deletions made by order number pass null as deletedBy.
        return await DeletePickTicketsCoreAsync<WorkOrder>(orderId.Value, [pickTicketId.Value], null).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeletePickTicketsAsync(Guid orderId, IEnumerable<Guid> pickTicketIds, string deletedBy = null)
    {
        return await DeletePickTicketsCoreAsync<WorkOrder>(orderId, pickTicketIds, deletedBy).ConfigureAwait(false);
    }
}
