/*
 * Two operations act on a pick ticket's picked goods. One moves the picked lines onto an empty
 * cart. The other returns the picked quantities to inventory at a location and then resets the
 * picks. Both load the ticket with its lines, picks and consolidation lines. Both stop with a
 * Conflict error if a line is being picked on a device, a fulfillable consolidation line is being
 * packed, or an assembly consolidation line has consumptions. Both can take the ticket off its
 * batch through RemoveFromBatchWithPicksIntact before changing lines, and both write HistoryLog
 * rows stamped with the user and UTC time.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.PickTickets.Core.Models;
using CYNOTIA.Mgr.Services.Carts;
using CYNOTIA.Mgr.Services.Picking;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

public partial class PickTicketService : PickTicketServiceBase, IPickTicketService
{
    /// <summary>
    /// The checks run in a fixed order: user, ticket, device activity, cart, cart emptiness,
    /// picking process rule, then batch. The first check that fails decides the error, and this
    /// method changes no line before all of them pass.
    /// </summary>
    public async Task<ErrorOr<Success>> StagePicksToCartAsync(Guid pickTicketId, int cartId, bool removeFromBatch,
        string updatedBy)
    {
        // A blank or whitespace-only user is rejected before any query runs.
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }

        // Lines, picks and consolidation lines are loaded tracked, because the checks below read
        // them and the loop later edits the lines.
        var pickTicket = await _db.PickTickets
            .Include(pt => pt.Batch)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.Picks)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.ConsolidationLines)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
            .ConfigureAwait(false);
        if (pickTicket is null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");
        }

        // One line active on a device is enough to block the whole ticket.
        if (pickTicket.PickTicketLines.Any(ptl => ptl.PickActive))
        {
            return Error.Conflict("General.Conflict", "Pick ticket is active on a device.");
        }

        // Consolidation lines from every ticket line are flattened so both type-specific checks
        // below see all of them.
        var consolidationLines = pickTicket.PickTicketLines
            .SelectMany(ptl => ptl.ConsolidationLines)
            .ToList();
        if (consolidationLines.OfType<FulfillableConsolidationLine>().Any(l => l.PackActive))
        {
            return Error.Conflict("General.Conflict", "Related consolidation is active on a device.");
        }
        if (consolidationLines.OfType<AssemblyConsolidationLine>().Any(l => l.Consumptions.Count > 0))
        {
            return Error.Conflict("General.Conflict", "Related consolidation is active for assembly on a device.");
        }

        // The cart is read untracked. Only its id and label are used later, and its current lines
        // serve only the emptiness check.
        var cart = await _db.Carts
            .AsNoTracking()
            .Include(c => c.CurrentCartPickTicketLines)
            .FirstOrDefaultAsync(c => c.Id == cartId)
            .ConfigureAwait(false);
        if (cart is null)
        {
            return Error.NotFound("General.NotFound", "Can't find cart.");
        }

        // Emptiness is checked on the pick ticket lines currently on the cart.
        if (cart.CurrentCartPickTicketLines?.Count > 0)
        {
            return Error.Conflict("General.Conflict", $"Cart {cart.Label} is not empty.");
        }

        // The ticket's picking process id is passed as a one-element collection, and any errors
        // from the rule are returned unchanged.
        var pickingProcessRule = await CartPickingProcessRules.EnsureCartAllowsAsync(_db, cart.Id, [pickTicket.PickingProcessId]).ConfigureAwait(false);
        if (pickingProcessRule.IsError)
        {
            return pickingProcessRule.Errors;
        }

        // batchName is set only when the ticket was on a batch and is taken off it, so the staging
        // log names only a batch that was left.
        var batchName = string.Empty;
        if (pickTicket.BatchId.HasValue)
        {
            if (removeFromBatch)
            {
                batchName = pickTicket.Batch?.Name;

                var removeFromBatchResult = await RemoveFromBatchWithPicksIntact(pickTicketId, updatedBy).ConfigureAwait(false);
                if (removeFromBatchResult.IsError)
                {
                    return removeFromBatchResult.Errors;
                }
            }
            else
            {
                // A batched ticket without removeFromBatch stops here, before any line is changed.
                return Error.Conflict("General.Conflict", "Pick ticket is on a batch. Staging to a cart requires removing it from the batch.");
            }
        }

        // Only lines with at least one pick move to the cart. For example, a three-line ticket
        // with picks on one line moves just that line.
        var pickedLines = pickTicket.PickTicketLines
            .Where(ptl => ptl.Picks.Count != 0)
            .ToList();
        if (pickedLines.Count == 0)
        {
            return Error.NotFound("General.NotFound", "No picks found.");
        }

        foreach (var line in pickedLines)
        {
            // The old cart id is copied before it is overwritten, so PreviousCartId holds where
            // the line sat just before staging.
            line.PreviousCartId = line.CurrentCartId;
            line.CurrentCartId = cart.Id;
        }

        // Clearing CartTypeId is saved in the same SaveChangesAsync as the line moves.
        pickTicket.CartTypeId = null;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        // RemoveFromDeviceAsync runs only after the line moves are saved, and the history log is
        // saved by a second SaveChangesAsync after it.
        await RemoveFromDeviceAsync(pickTicket.Id).ConfigureAwait(false);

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
            RecordDateTime = DateTime.UtcNow
        });
        await _db.SaveChangesAsync().ConfigureAwait(false);

        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId)).ConfigureAwait(false);

        return new Success();
    }
    /// <summary>
    /// Unlike staging, a batched ticket continues when removeFromBatch is false. It then stays on
    /// its batch, and the batch name is still written to every log row.
    /// </summary>
    public async Task<ErrorOr<Success>> UnpickToLocationAsync(Guid pickTicketId, bool removeFromBatch,
        int locationId, bool allocateOrder, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }

        // The location is loaded untracked with its facility and zone, whose names go into each
        // log row. A missing location fails before the ticket is read.
        var location = await _db.Locations
            .AsNoTracking()
            .Include(l => l.Facility)
            .Include(l => l.Zone)
            .FirstOrDefaultAsync(l => l.Id == locationId)
            .ConfigureAwait(false);
        if (location is null)
        {
            return Error.NotFound("General.NotFound", "Can't find location.");
        }

        // quantityOne is the least summed pick quantity a line needs before it is returned to
        // inventory.
        const int quantityOne = 1;
        // ItemMaster supplies the item number for the logs, and Lot supplies the lot number used
        // to group the picks.
        var pickTicket = await _db.PickTickets
            .Include(oh => oh.Batch)
            .Include(oh => oh.PickTicketLines)
            .ThenInclude(od => od.ItemMaster)
            .Include(oh => oh.PickTicketLines)
            .ThenInclude(od => od.Picks)
            .ThenInclude(p => p.Lot)
            .Include(oh => oh.PickTicketLines)
            .ThenInclude(od => od.ConsolidationLines)
            .FirstOrDefaultAsync(o => o.Id == pickTicketId)
            .ConfigureAwait(false);
        if (pickTicket is null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");
        }

        if (pickTicket.PickTicketLines.Any(ptl => ptl.PickActive))
        {
            return Error.Conflict("General.Conflict", "Pick ticket is active on a device.");
        }

        var consolidationLines = pickTicket.PickTicketLines
            .SelectMany(ptl => ptl.ConsolidationLines)
            .ToList();
        if (consolidationLines.OfType<FulfillableConsolidationLine>().Any(l => l.PackActive))
        {
            return Error.Conflict("General.Conflict", "Related consolidation is active for packing on a device.");
        }
        if (consolidationLines.OfType<AssemblyConsolidationLine>().Any(l => l.Consumptions.Count > 0))
        {
            return Error.Conflict("General.Conflict", "Related consolidation is active for assembly on a device.");
        }

        var batchName = string.Empty;
        if (pickTicket.BatchId.HasValue)
        {
            batchName = pickTicket.Batch?.Name ?? string.Empty;
            if (removeFromBatch)
            {
                var removeFromBatchResult = await
                    RemoveFromBatchWithPicksIntact(pickTicketId, updatedBy).ConfigureAwait(false);
                if (removeFromBatchResult.IsError)
                    return removeFromBatchResult.Errors;
            }
        }

        var pickedLines = pickTicket.PickTicketLines
            .Where(ptl => ptl.Picks.Count != 0)
            .ToList();
        if (pickedLines.Count == 0)
        {
            return Error.NotFound("General.NotFound", "No picks found.");
        }

        foreach (var pickedItem in pickedLines)
        {
            // A line whose picks sum to zero or less is skipped. It gets no inventory, no log row
            // and no location assignment.
            if (pickedItem.Picks.Sum(p => p.Quantity) >= quantityOne) // if picked even 1
            {
                //return the picked quantity to inventory, per lot
                var byLot = pickedItem.Picks
                    .GroupBy(p => p.Lot?.LotNumber)
                    .Select(g => new { LotNumber = g.Key, Quantity = g.Sum(p => p.Quantity) })
                    .Where(g => g.Quantity > 0);

                // Picks without a lot form a single null-key group. For example, picks of 2 and 3
                // on lot A and 1 with no lot give two AddInventoryAsync calls: 5 for lot A and 1
                // with a null lot number.
                foreach (var g in byLot)
                {
                    var addInventoryResult = await _inventoryService.AddInventoryAsync(new()
                    {
                        ItemId = pickedItem.ItemMasterId,
                        LocationId = location.Id,
                        Quantity = g.Quantity,
                        LotNumber = g.LotNumber,
                        UpdatedBy = updatedBy
                    }).ConfigureAwait(false);
                    // An inventory error returns at once. By then, log rows and location changes
                    // for earlier lines have already been saved.
                    if (addInventoryResult.IsError)
                    {
                        return addInventoryResult.Errors;
                    }
                }

                if (allocateOrder) //Assign location to the picked line
                {
                    // The new PickLocationId is saved by the SaveChangesAsync at the end of this
                    // line's iteration.
                    pickedItem.PickLocationId = location.Id;
                }

                // Qty1 logs the line's whole pick sum, including lot groups dropped for netting to
                // zero or less, so it can differ from the total added to inventory.
                _db.HistoryLogs.Add(new HistoryLog
                {
                    Type = HistoryLogRecordType.UnpickOrder,
                    OrderNumber = pickTicket.PickTicketNumber,
                    Batch = batchName,
                    ItemNumber = pickedItem.ItemMaster.ItemNumber,
                    Location1 = location.Name,
                    Area1 = location.Facility?.Name,
                    Zone1 = location.Zone?.Name,
                    Qty1 = pickedItem.Picks.Sum(odp => odp.Quantity).ToString(),
                    User = updatedBy,
                    RecordDateTime = DateTime.UtcNow
                });
                // Saving once per line commits each returned line's log row and location change
                // before the next line's inventory calls run.
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        // Picks are reset only after every picked line has been processed, and the reset's result
        // becomes this method's result.
        return await ResetPicksAsync(pickTicket.Id, updatedBy).ConfigureAwait(false);
    }
}
