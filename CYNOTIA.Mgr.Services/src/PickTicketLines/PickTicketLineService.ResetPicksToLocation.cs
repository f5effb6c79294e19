/*
 * Puts a pick ticket line's picked quantity back into inventory at a chosen location, then hands
 * the rest of the reset to the ResetPicksAsync overload that takes the line id and user. Checks
 * run in a fixed order before any change: user, location, line, device and pack or assembly
 * guards, then existing picks. Inventory is added once per lot. The optional pick-location change
 * and a history log are then saved together, before the overload is called.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;

namespace CYNOTIA.Mgr.Services.PickTicketLines;

public partial class PickTicketLineService : IPickTicketLineService
{
    public async Task<ErrorOr<Success>> ResetPicksAsync(int locationId, Guid pickTicketLineId, string updatedBy, bool allocateOrder)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
            return Error.Validation(description: "User associated with the operation can't be blank.");
        // Location is only read, so it is not tracked; Facility and Zone are loaded for the
        // history log.
        var location = await _db.Locations
            .AsNoTracking().Include(l => l.Facility).Include(l => l.Zone)
            .FirstOrDefaultAsync(l => l.Id == locationId).ConfigureAwait(false);
        if (location is null) return Error.NotFound(description: "Can't find location.");
        // The line is tracked so that a later PickLocationId change is written by
        // SaveChangesAsync.
        var pickTicketLine = await _db.PickTicketLines
            .Include(ptl => ptl.PickTicket).ThenInclude(pt => pt.Batch)
            .Include(ptl => ptl.ItemMaster)
            .Include(ptl => ptl.Picks).ThenInclude(p => p.Lot)
            .Include(ptl => ptl.ConsolidationLines).ThenInclude(cl => (cl as FulfillableConsolidationLine).Packs)
            .Include(ptl => ptl.ConsolidationLines).ThenInclude(cl => (cl as AssemblyConsolidationLine).Consumptions)
            .FirstOrDefaultAsync(o => o.Id == pickTicketLineId).ConfigureAwait(false);
        if (pickTicketLine is null) return Error.NotFound(description: "Could not find pick ticket line.");
        // The cast-based includes load Packs and Consumptions only for their subtypes, and OfType
        // reads the same subtypes back here.
        var packActive = pickTicketLine.ConsolidationLines.OfType<FulfillableConsolidationLine>().Any(l => l.PackActive);
        var packed = pickTicketLine.ConsolidationLines.OfType<FulfillableConsolidationLine>().Any(l => l.Packs.Count > 0);
        var assemblyStarted = pickTicketLine.ConsolidationLines.OfType<AssemblyConsolidationLine>().Any(l => l.Consumptions.Count > 0);

        if (pickTicketLine.PickActive)
            return Error.Validation(description: $"Cannot reset picks for line {pickTicketLine.LineNumber} because it is active on a device.");
        if (packActive)
            return Error.Validation(description: $"Cannot reset picks for line {pickTicketLine.LineNumber} because its related consolidation line is pack active on a device.");
        if (packed)
            return Error.Validation(description: $"Cannot reset picks for line {pickTicketLine.LineNumber} because its related consolidation line has packs against it.");
        if (assemblyStarted)
            return Error.Validation(description: $"Cannot reset picks for line {pickTicketLine.LineNumber} because its related consolidation line has started assembly.");
        // A line with no picks returns NotFound before any inventory is touched.
        if (pickTicketLine.Picks.Count == 0)
            return Error.NotFound(description: "No picks found.");

        // If the picks net to zero or less, no inventory is added and no log is written, but the
        // overload is still called.
        var quantity = pickTicketLine.Picks.Sum(p => p.Quantity);

        if (quantity > 0)
        {
            // Picks without a lot share the null key. For example, lot A 5 and lot A -2 with
            // unlotted 3 give A:3 and null:3, while a group that sums to zero or less is skipped.
            var grouped = pickTicketLine.Picks
                .GroupBy(p => p.Lot?.LotNumber)
                .Select(g => new { LotNumber = g.Key, Quantity = g.Sum(p => p.Quantity) })
                .Where(g => g.Quantity > 0);

            foreach (var g in grouped)
            {
                var adjustInventoryResult = await _inventoryService
                    .AddInventoryAsync(new AddOrUpdateInventory
                    {
                        ItemId = pickTicketLine.ItemMasterId,
                        LocationId = location.Id,
                        Quantity = g.Quantity,
                        LotNumber = g.LotNumber,
                        UpdatedBy = updatedBy
                    }).ConfigureAwait(false);
                // Stops at the first failing lot and returns its errors, so the log is never added
                // or saved.
                if (adjustInventoryResult.IsError) return adjustInventoryResult.Errors;
            }

            if (allocateOrder) pickTicketLine.PickLocationId = location.Id;

            // Qty1 logs the total of all picks, not a per-lot amount.
            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = Dom.Entities.Enums.HistoryLogRecordType.UnpickOrder,
                OrderNumber = pickTicketLine.PickTicket.PickTicketNumber,
                Batch = pickTicketLine.PickTicket.Batch?.Name,
                ItemNumber = pickTicketLine.ItemMaster.ItemNumber,
                Location1 = location.Name,
                Qty1 = quantity.ToString(),
                User = updatedBy,
                Area1 = location.Facility?.Name,
                Zone1 = location.Zone?.Name,
                RecordDateTime = DateTime.UtcNow
            });
            // Pending changes are saved before the overload runs.
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return await ResetPicksAsync(pickTicketLineId, updatedBy).ConfigureAwait(false);
    }
}
