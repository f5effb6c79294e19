/*
 * Order-wide pick ticket commands for a sales order: removing tickets from batches, hold, release,
 * resetting picks, staging to a cart, unpicking back to a location, and assigning to or removing
 * from a device. Most commands start from LoadPickTicketsAsync, which checks the order and loads
 * its tickets tracked with their lines and batch. Many then refuse with a Conflict when a line is
 * PickActive, change the tracked tickets and lines, and finish through SaveTicketsAsync or
 * ResetPicksCoreAsync. Both of those save, publish a PickTicketStateChangedEvent and recalculate
 * the order. Commands that take tickets off a batch publish a PickTicketBatchStateChangedEvent
 * only after that save, and the device commands just save.
 */
#pragma warning disable CS0618 // CartTypeId, CartCompartmentId and the cart links of pick ticket lines are obsolete but still stored
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketBatches;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

namespace CYNOTIA.Mgr.Services.SalesOrders.Core;

/// <summary>
/// The order-wide pick ticket commands: each applies to every pick ticket of the order, with the
/// same rules as on a single ticket (a ticket being picked on a device is never changed).
/// </summary>
public partial class SalesOrderService
{
    /// <inheritdoc />
    public async Task<ErrorOr<Success>> RemovePickTicketsFromBatchesAsync(Guid orderId, string? updatedBy)
    {
        var pickTickets = await LoadPickTicketsAsync(orderId).ConfigureAwait(false);
        if (pickTickets.IsError)
        {
            return pickTickets.Errors;
        }

        // Only tickets on a batch are considered, and the active check covers only those. When no
        // ticket is on a batch, the call succeeds without saving anything.
        var batched = pickTickets.Value.Where(pt => pt.BatchId.HasValue).ToList();
        var active = batched.FirstOrDefault(pt => pt.PickTicketLines.Any(ptl => ptl.PickActive));
        if (active is not null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {active.PickTicketNumber} is actively being worked on.");
        }

        if (batched.Count == 0)
        {
            return Result.Success;
        }

        // Batch ids are collected before BatchId is cleared. The ticket events published by the
        // reset carry the new null BatchId, so only this list tells which batches lost tickets.
        var batchIds = batched.Select(pt => pt.BatchId!.Value).Distinct().ToList();
        foreach (var pickTicket in batched)
        {
            // The history entry is added before the ticket leaves its batch, so the batch name is
            // read from the loaded Batch. Nothing is saved until the reset below, which writes
            // these changes together with the reset picks.
            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = HistoryLogRecordType.RemoveFromBatch,
                OrderNumber = pickTicket.PickTicketNumber,
                Batch = pickTicket.Batch?.Name,
                DateTime1 = DateTime.UtcNow,
                RecordDateTime = DateTime.UtcNow,
                User = updatedBy,
            });

            pickTicket.BatchId = null;
            pickTicket.CartCompartmentId = null;
            pickTicket.CartTypeId = null;
        }

        // Leaving the batch resets the picks, as for a single ticket.
        var reset = await ResetPicksCoreAsync(batched, updatedBy, false).ConfigureAwait(false);
        if (reset.IsError)
        {
            return reset.Errors;
        }

        // Published only after the reset has saved, so listeners see the tickets already off their
        // batches.
        await _publisher.Publish(new PickTicketBatchStateChangedEvent(batchIds)).ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> HoldPickTicketsAsync(Guid orderId, string? updatedBy)
    {
        var pickTickets = await LoadPickTicketsAsync(orderId).ConfigureAwait(false);
        if (pickTickets.IsError)
        {
            return pickTickets.Errors;
        }

        // Tickets already held or complete, or active on a device, are skipped as in the bulk hold
        // of pick tickets.
        var held = pickTickets.Value
            .Where(pt => pt.Status is not (PickTicketStatus.OnHold or PickTicketStatus.Complete)
                         && !pt.PickTicketLines.Any(ptl => ptl.PickActive))
            .ToList();

        foreach (var pickTicket in held)
        {
            pickTicket.Status = PickTicketStatus.OnHold;
            TouchTicket(pickTicket, updatedBy);
            // Only lines not yet picked, meaning neither Picked nor PickedWithShortPicks, leave
            // their device; lines already picked keep theirs.
            foreach (var line in pickTicket.PickTicketLines.Where(ptl => ptl.PickStatus is not (PickStatus.Picked or PickStatus.PickedWithShortPicks)))
            {
                line.DeviceId = null;
            }

            AddHistoryLog(pickTicket.PickTicketNumber, HistoryLogRecordType.PickTicketHold, updatedBy, null);
        }

        // Runs even when no ticket qualified: the save finds nothing to write, no event is
        // published, and the order is still recalculated.
        return await SaveTicketsAsync(orderId, held).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ReleasePickTicketsAsync(Guid orderId, string? updatedBy)
    {
        var pickTickets = await LoadPickTicketsAsync(orderId).ConfigureAwait(false);
        if (pickTickets.IsError)
        {
            return pickTickets.Errors;
        }

        // Only held tickets are released, each to Available whatever it was before the hold. Lines
        // do not get back the device that the hold cleared.
        var released = pickTickets.Value.Where(pt => pt.Status == PickTicketStatus.OnHold).ToList();
        foreach (var pickTicket in released)
        {
            pickTicket.Status = PickTicketStatus.Available;
            TouchTicket(pickTicket, updatedBy);
            AddHistoryLog(pickTicket.PickTicketNumber, HistoryLogRecordType.PickTicketRelease, updatedBy, null);
        }

        return await SaveTicketsAsync(orderId, released).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ResetPickTicketPicksAsync(Guid orderId, string? updatedBy, bool resetPacks = false)
    {
        var pickTickets = await LoadPickTicketsAsync(orderId).ConfigureAwait(false);
        if (pickTickets.IsError)
        {
            return pickTickets.Errors;
        }

        // Every ticket of the order is reset, held ones included. One ticket active on a device
        // makes ResetPicksCoreAsync refuse the whole call.
        return await ResetPicksCoreAsync(pickTickets.Value, updatedBy, resetPacks).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ResetSinglePickTicketPicksAsync(Guid pickTicketId, string? updatedBy, bool resetPacks = false)
    {
        // The ticket must belong to a sales order. Its batch is not loaded because the reset reads
        // only the lines.
        var pickTicket = await _db.PickTickets
            .Include(pt => pt.PickTicketLines)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId && pt.Order is SalesOrder)
            .ConfigureAwait(false);

        if (pickTicket is null)
        {
            return Error.NotFound("General.NotFound", "Could not find pick ticket.");
        }

        return await ResetPicksCoreAsync([pickTicket], updatedBy, resetPacks).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> StagePickTicketsToCartAsync(Guid orderId, int cartId, bool removeFromBatch, string? updatedBy)
    {
        var pickTickets = await LoadPickTicketsAsync(orderId).ConfigureAwait(false);
        if (pickTickets.IsError)
        {
            return pickTickets.Errors;
        }

        // The active check covers every ticket of the order, including tickets that end up not
        // being staged.
        var active = pickTickets.Value.FirstOrDefault(pt => pt.PickTicketLines.Any(ptl => ptl.PickActive));
        if (active is not null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {active.PickTicketNumber} is active on a device.");
        }

        var cart = await _db.Carts.AsNoTracking().FirstOrDefaultAsync(c => c.Id == cartId).ConfigureAwait(false);
        if (cart is null)
        {
            return Error.NotFound("General.NotFound", "Can't find cart.");
        }

        var ownLineIds = pickTickets.Value.SelectMany(pt => pt.PickTicketLines).Select(ptl => ptl.Id).ToList();
        // The cart counts as empty when it holds no lines other than this order's own, so staging
        // an order again onto the cart it is already on is allowed. For example, cart 7 holding
        // only this order's line L1 passes, but if it also holds a line of another order the call
        // is a Conflict.
        if (await _db.PickTicketLines.AnyAsync(ptl => ptl.CurrentCartId == cartId && !ownLineIds.Contains(ptl.Id)).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"Cart {cart.Label} is not empty.");
        }

        // A line counts as picked when it has at least one pick row, whatever its quantity. Only
        // tickets with such a line are staged, and when there are none the call fails with
        // NotFound.
        var pickedLineIds = await PickedLineIdsAsync(ownLineIds).ConfigureAwait(false);
        var staged = pickTickets.Value.Where(pt => pt.PickTicketLines.Any(ptl => pickedLineIds.Contains(ptl.Id))).ToList();
        if (staged.Count == 0)
        {
            return Error.NotFound("General.NotFound", "No picks found.");
        }

        // Only staged tickets are checked for a batch. Without removeFromBatch, one batched ticket
        // blocks the call; with it, every staged ticket leaves its batch.
        var batched = staged.FirstOrDefault(pt => pt.BatchId.HasValue);
        if (batched is not null && !removeFromBatch)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {batched.PickTicketNumber} is on a batch. Staging to a cart requires removing it from the batch.");
        }

        // The batch ids and each batch name are read before BatchId is cleared, for the batch
        // event and the history entry.
        var batchIds = staged.Where(pt => pt.BatchId.HasValue).Select(pt => pt.BatchId!.Value).Distinct().ToList();
        foreach (var pickTicket in staged)
        {
            var batchName = pickTicket.Batch?.Name;
            pickTicket.BatchId = null;
            pickTicket.CartCompartmentId = null;
            pickTicket.CartTypeId = null;
            TouchTicket(pickTicket, updatedBy);

            // Only picked lines move onto the cart; every line leaves its device.
            foreach (var line in pickTicket.PickTicketLines)
            {
                if (pickedLineIds.Contains(line.Id))
                {
                    // PreviousCartId keeps the cart the line was on before. The picks themselves
                    // are kept, not reset.
                    line.PreviousCartId = line.CurrentCartId;
                    line.CurrentCartId = cart.Id;
                }

                line.PickActive = false;
                line.DeviceId = null;
            }

            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = HistoryLogRecordType.StageOrder,
                OrderNumber = pickTicket.PickTicketNumber,
                Batch = batchName,
                CartLabel = cart.Label,
                User = updatedBy,
                CustomField1 = pickTicket.CustomField1,
                CustomField2 = pickTicket.CustomField2,
                CustomField3 = pickTicket.CustomField3,
                CustomField4 = pickTicket.CustomField4,
                RecordDateTime = DateTime.UtcNow,
            });
        }

        // The save and the ticket event come first. The batch event follows only when some staged
        // ticket was on a batch, and only after the save succeeded.
        var saved = await SaveTicketsAsync(orderId, staged).ConfigureAwait(false);
        if (saved.IsError)
        {
            return saved.Errors;
        }

        if (batchIds.Count > 0)
        {
            await _publisher.Publish(new PickTicketBatchStateChangedEvent(batchIds)).ConfigureAwait(false);
        }

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UnpickPickTicketsToLocationAsync(Guid orderId, bool removeFromBatch, int locationId, bool allocateOrder, string? updatedBy)
    {
        // The stock goes back through the inventory service, which needs the user.
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }

        // The location is checked before the tickets are loaded, so a missing location is reported
        // even when the order does not exist.
        var location = await _db.Locations.AsNoTracking().FirstOrDefaultAsync(l => l.Id == locationId).ConfigureAwait(false);
        if (location is null)
        {
            return Error.NotFound("General.NotFound", "Can't find location.");
        }

        var pickTickets = await LoadPickTicketsAsync(orderId).ConfigureAwait(false);
        if (pickTickets.IsError)
        {
            return pickTickets.Errors;
        }

        var active = pickTickets.Value.FirstOrDefault(pt => pt.PickTicketLines.Any(ptl => ptl.PickActive));
        if (active is not null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {active.PickTicketNumber} is active on a device.");
        }

        var lineIds = pickTickets.Value.SelectMany(pt => pt.PickTicketLines).Select(ptl => ptl.Id).ToList();
        // Only picks with a positive quantity are unpicked. Each is projected with its lot number,
        // null when it has no lot, and with the line's item number for the history entry.
        var picks = await _db.Picks
            .AsNoTracking()
            .Where(p => lineIds.Contains(p.PickTicketLineId) && p.Quantity > 0)
            .Select(p => new { p.PickTicketLineId, LotNumber = p.Lot == null ? null : p.Lot.LotNumber, p.Quantity, ItemNumber = p.PickTicketLine.ItemMaster!.ItemNumber })
            .ToListAsync()
            .ConfigureAwait(false);

        if (picks.Count == 0)
        {
            return Error.NotFound("General.NotFound", "No picks found.");
        }

        // Tickets with no such pick are left alone: they are neither taken off their batch nor
        // reset.
        var unpicked = pickTickets.Value.Where(pt => pt.PickTicketLines.Any(ptl => picks.Any(p => p.PickTicketLineId == ptl.Id))).ToList();
        var batchIds = new List<Guid>();
        // Without removeFromBatch the tickets stay on their batches, but they still lose their
        // picks below.
        if (removeFromBatch)
        {
            foreach (var pickTicket in unpicked.Where(pt => pt.BatchId.HasValue))
            {
                batchIds.Add(pickTicket.BatchId!.Value);
                pickTicket.BatchId = null;
                pickTicket.CartCompartmentId = null;
            }
        }

        // The picked quantity goes back to stock at the location, per item and lot, through the
        // inventory service.
        foreach (var line in unpicked.SelectMany(pt => pt.PickTicketLines))
        {
            var linePicks = picks.Where(p => p.PickTicketLineId == line.Id).ToList();
            if (linePicks.Count == 0)
            {
                continue;
            }

            // Lines whose stock was added before a failure stay in stock, and the picks are not
            // reset, as when unpicking a single pick ticket.
            foreach (var byLot in linePicks.GroupBy(p => p.LotNumber))
            {
                // One AddInventoryAsync call is made per lot of the line. For example, picks of
                // lot A for 3 and 2 and an unlotted pick of 4 give two calls, lot A for 5 and no
                // lot for 4, and the history entry records 9.
                var added = await _inventoryService.AddInventoryAsync(new()
                {
                    ItemId = line.ItemMasterId,
                    LocationId = location.Id,
                    Quantity = byLot.Sum(p => p.Quantity),
                    LotNumber = byLot.Key,
                    UpdatedBy = updatedBy,
                }).ConfigureAwait(false);
                if (added.IsError)
                {
                    return added.Errors;
                }
            }

            // With allocateOrder, the line's pick location becomes the location the stock went
            // back to.
            if (allocateOrder)
            {
                line.PickLocationId = location.Id;
            }

            // The entry is filed under the pick ticket's number and the first pick's item number,
            // with the line's total unpicked quantity.
            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = HistoryLogRecordType.UnpickOrder,
                OrderNumber = unpicked.First(pt => pt.Id == line.PickTicketId).PickTicketNumber,
                ItemNumber = linePicks[0].ItemNumber,
                Location1 = location.Name,
                Qty1 = linePicks.Sum(p => p.Quantity).ToString(),
                User = updatedBy,
                RecordDateTime = DateTime.UtcNow,
            });
        }

        // The picks are reset only after every line's stock is back, so by the end of a successful
        // run the goods are never both in stock and still picked.
        var reset = await ResetPicksCoreAsync(unpicked, updatedBy, false).ConfigureAwait(false);
        if (reset.IsError)
        {
            return reset.Errors;
        }

        if (batchIds.Count > 0)
        {
            await _publisher.Publish(new PickTicketBatchStateChangedEvent(batchIds.Distinct().ToList())).ConfigureAwait(false);
        }

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> AssignPickTicketsToDeviceAsync(Guid orderId, int deviceId, string? updatedBy)
    {
        // The device is checked before the order. Assignment is refused when any ticket of the
        // order is on a batch or active on a device; otherwise every line of every ticket gets the
        // device.
        if (!await _db.Devices.AnyAsync(d => d.Id == deviceId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Can't find device.");
        }

        var pickTickets = await LoadPickTicketsAsync(orderId).ConfigureAwait(false);
        if (pickTickets.IsError)
        {
            return pickTickets.Errors;
        }

        var batched = pickTickets.Value.FirstOrDefault(pt => pt.BatchId.HasValue);
        if (batched is not null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {batched.PickTicketNumber} is on a batch.");
        }

        var active = pickTickets.Value.FirstOrDefault(pt => pt.PickTicketLines.Any(ptl => ptl.PickActive));
        if (active is not null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {active.PickTicketNumber} is active on a device.");
        }

        // An order with no tickets succeeds with nothing changed. The change is saved directly,
        // with no ticket event and no recalculation of the order.
        foreach (var pickTicket in pickTickets.Value)
        {
            pickTicket.PickTicketLines.ForEach(ptl => ptl.DeviceId = deviceId);
            TouchTicket(pickTicket, updatedBy);
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid orderId, string? updatedBy)
    {
        var pickTickets = await LoadPickTicketsAsync(orderId).ConfigureAwait(false);
        if (pickTickets.IsError)
        {
            return pickTickets.Errors;
        }

        // A ticket on a batch blocks the call. There is no active check here; the call clears
        // PickActive as well as the device on every line of every ticket.
        var batched = pickTickets.Value.FirstOrDefault(pt => pt.BatchId.HasValue);
        if (batched is not null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {batched.PickTicketNumber} is on a batch.");
        }

        foreach (var pickTicket in pickTickets.Value)
        {
            foreach (var line in pickTicket.PickTicketLines)
            {
                line.PickActive = false;
                line.DeviceId = null;
            }

            TouchTicket(pickTicket, updatedBy);
        }

        // Saved directly, with no ticket event and no recalculation.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// The order's pick tickets, tracked, with their lines and batch; NotFound when the sales order
    /// doesn't exist.
    /// </summary>
    private async Task<ErrorOr<List<PickTicket>>> LoadPickTicketsAsync(Guid orderId)
    {
        if (!await _db.SalesOrders.AnyAsync(o => o.Id == orderId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // An order without tickets gives an empty list. The batch is included so that batch names
        // can be written to history entries.
        return await _db.PickTickets
            .Include(pt => pt.PickTicketLines)
            .Include(pt => pt.Batch)
            .Where(pt => pt.OrderId == orderId)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Returns each line id once, however many picks the line has. A set keeps the Contains checks
    /// in the staging loop cheap.
    /// </summary>
    private async Task<HashSet<Guid>> PickedLineIdsAsync(IReadOnlyCollection<Guid> lineIds)
    {
        var picked = await _db.Picks
            .Where(p => lineIds.Contains(p.PickTicketLineId))
            .Select(p => p.PickTicketLineId)
            .Distinct()
            .ToListAsync()
            .ConfigureAwait(false);

        return picked.ToHashSet();
    }

    /// <summary>
    /// Deletes the picks of the tickets and sets their lines back to not picked; a held ticket stays
    /// held, any other goes back to Available. With resetPacks the packs of the fulfillments built
    /// from these tickets are reset as well. Saves, announces the tickets and recalculates the order.
    /// </summary>
    private async Task<ErrorOr<Success>> ResetPicksCoreAsync(IReadOnlyList<PickTicket> pickTickets, string? updatedBy, bool resetPacks)
    {
        // The check is repeated here because the resets call this method without checking first.
        // It refuses before anything is changed.
        var active = pickTickets.FirstOrDefault(pt => pt.PickTicketLines.Any(ptl => ptl.PickActive));
        if (active is not null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {active.PickTicketNumber} is active on a device.");
        }

        var lineIds = pickTickets.SelectMany(pt => pt.PickTicketLines).Select(ptl => ptl.Id).ToList();

        if (resetPacks)
        {
            // The fulfillments to reset are those whose consolidation holds any line of these
            // tickets. Their packs are reset first, and ResetPacksCoreAsync saves and publishes on
            // its own, so its save also writes any changes already pending in the context. If a
            // pack is active, the call stops there and no pick is touched.
            var fulfillmentIds = await _db.OrderFulfillments
                .Where(f => f.FulfillableConsolidation.Lines.Any(l => lineIds.Contains(l.PickTicketLineId)))
                .Select(f => f.Id)
                .ToListAsync()
                .ConfigureAwait(false);

            if (fulfillmentIds.Count > 0)
            {
                var packsReset = await ResetPacksCoreAsync(fulfillmentIds, updatedBy).ConfigureAwait(false);
                if (packsReset.IsError)
                {
                    return packsReset.Errors;
                }
            }
        }

        // Every pick row of the lines is deleted, whatever its quantity, and the deletion is
        // written by the save below.
        _db.Picks.RemoveRange(await _db.Picks.Where(p => lineIds.Contains(p.PickTicketLineId)).ToListAsync().ConfigureAwait(false));

        foreach (var pickTicket in pickTickets)
        {
            foreach (var line in pickTicket.PickTicketLines)
            {
                line.PickStatus = PickStatus.NotPicked;
                line.PickedBy = null;
                line.PickingStartedUtc = null;
                line.PickingCompletedUtc = null;
            }

            // A held ticket stays OnHold. Any other status, Complete included, goes back to
            // Available, and the progress timestamps are cleared.
            if (pickTicket.Status != PickTicketStatus.OnHold)
            {
                pickTicket.Status = PickTicketStatus.Available;
            }

            pickTicket.InProgressUtc = null;
            pickTicket.CompletedUtc = null;
            TouchTicket(pickTicket, updatedBy);
            AddHistoryLog(pickTicket.PickTicketNumber, HistoryLogRecordType.ResetPicks, updatedBy, null);
        }

        // Order ids are taken from the tickets themselves, so the single-ticket reset recalculates
        // that ticket's own order.
        var orderIds = pickTickets.Select(pt => pt.OrderId).Distinct().ToList();
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // With no tickets, the save writes nothing and the call succeeds without an event or a
        // recalculation. The ticket events carry each ticket's BatchId as it now stands.
        if (pickTickets.Count > 0)
        {
            await _publisher.Publish(new PickTicketStateChangedEvent(
                pickTickets.Select(pt => new PickTicketStateChange(pt.Id, pt.OrderId, pt.BatchId)).ToList())).ConfigureAwait(false);

            return await RecalculateStatusesCoreAsync(orderIds, true).ConfigureAwait(false);
        }

        return Result.Success;
    }

    /// <summary>
    /// Saves the changed tickets, announces them and recalculates the order's status.
    /// </summary>
    private async Task<ErrorOr<Success>> SaveTicketsAsync(Guid orderId, IReadOnlyList<PickTicket> changed)
    {
        // The order is recalculated even when no ticket changed, and the caller gets the result of
        // that recalculation.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        if (changed.Count > 0)
        {
            await _publisher.Publish(new PickTicketStateChangedEvent(
                changed.Select(pt => new PickTicketStateChange(pt.Id, pt.OrderId, pt.BatchId)).ToList())).ConfigureAwait(false);
        }

        return await RecalculateStatusesCoreAsync([orderId], true).ConfigureAwait(false);
    }

    /// <summary>
    /// A blank user keeps the previous UpdatedBy, but the update time is set on every call.
    /// </summary>
    private static void TouchTicket(PickTicket pickTicket, string? updatedBy)
    {
        if (!string.IsNullOrWhiteSpace(updatedBy))
        {
            pickTicket.UpdatedBy = updatedBy;
        }

        pickTicket.UpdatedDateTime = DateTime.UtcNow;
    }
}
