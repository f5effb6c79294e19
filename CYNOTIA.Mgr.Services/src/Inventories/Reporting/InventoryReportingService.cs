/*
 * Builds the inventory summary in two steps. First, a filtered item query, kept as an IQueryable,
 * limits which inventory rows are loaded. Then the loaded rows are grouped in memory by item and,
 * when requested, by location id and lot number. With IncludeZero, active items that match the
 * filters but have no inventory row are appended with zero quantity. The result is sorted by item
 * number, then location name, then lot, ignoring case.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

namespace CYNOTIA.Mgr.Services.Inventories.Reporting;

/// <summary>
/// Default implementation of IInventoryReportingService: stock per item, optionally split by
/// location and lot, read through EF.
/// </summary>
public class InventoryReportingService : IInventoryReportingService
{
    private readonly ManagerContext _db;

    public InventoryReportingService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<List<InventoryDisplay>>> GetInventorySummaryAsync(ReportInventorySummaryFormData data)
    {
        // Both filters are uppercased and matched as substrings, so "ab" finds "XABY".
        var itemNumber = data.ItemNumber?.Trim().ToUpper();
        var description = data.ItemDescription?.Trim().ToUpper();

        // Not run here. It is reused as a subquery in the inventory query and again for the
        // unstocked items.
        var items = _db.ItemMasters.AsNoTracking();
        if (!string.IsNullOrEmpty(itemNumber))
            items = items.Where(i => i.ItemNumber.ToUpper().Contains(itemNumber));
        if (!string.IsNullOrEmpty(description))
            items = items.Where(i => i.ItemDescription != null && i.ItemDescription.ToUpper().Contains(description));

        // The Any over items becomes a subquery, so only inventory of matching items is read.
        // Inactive items with stock are included, since IsActive applies only to the unstocked
        // items below.
        var rows = await _db.Inventories.AsNoTracking()
            .Where(inv => items.Any(i => i.Id == inv.ItemMasterId))
            .Select(inv => new
            {
                inv.ItemMasterId,
                inv.ItemMaster.ItemNumber,
                inv.ItemMaster.ItemDescription,
                inv.ItemMaster.Category,
                inv.ItemMaster.UnitCost,
                inv.LocationId,
                LocationName = inv.Location == null ? null : inv.Location.Name,
                LotNumber = inv.Lot == null ? null : inv.Lot.LotNumber,
                LotExpiration = inv.Lot == null ? null : inv.Lot.ExpirationDate,
                inv.Quantity
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // LocationId and Lot are set to null in the key unless ByLocation or ByLot is set, so
        // those rows merge into one group per item.
        var result = rows
            .GroupBy(r => new
            {
                r.ItemMasterId,
                LocationId = data.ByLocation ? r.LocationId : null,
                Lot = data.ByLot ? r.LotNumber : null
            })
            .Select(g =>
            {
                // Name, category, cost, location name and lot expiration all come from the group's
                // first row. With ByLot, rows are grouped by lot number, so the first row's
                // expiration stands for that number.
                var first = g.First();
                // Example: a quantity of 12 at a UnitCost of 2.50 gives an InventoryCost of 30.00.
                var quantity = g.Sum(r => r.Quantity);
                return new InventoryDisplay
                {
                    ItemId = first.ItemMasterId,
                    Item = first.ItemNumber,
                    ItemDescription = first.ItemDescription,
                    Category = first.Category,
                    LocationId = g.Key.LocationId,
                    Location = data.ByLocation ? first.LocationName : null,
                    Lot = g.Key.Lot,
                    LotExpiration = data.ByLot ? first.LotExpiration : null,
                    Quantity = quantity,
                    InventoryCost = quantity * first.UnitCost
                };
            })
            .Where(d => data.IncludeZero || d.Quantity != 0)
            .ToList();

        // Groups that sum to zero are dropped unless IncludeZero is set. With it, items that have
        // no inventory rows at all are also added, with location, lot and amounts left at their
        // defaults.
        if (data.IncludeZero)
        {
            // Built from all loaded rows, so an item whose rows sum to zero counts as stocked and
            // is not added a second time.
            var stocked = rows.Select(r => r.ItemMasterId).ToHashSet();
            var unstocked = await items
                .Where(i => i.IsActive && !stocked.Contains(i.Id))
                .Select(i => new InventoryDisplay
                {
                    ItemId = i.Id,
                    Item = i.ItemNumber,
                    ItemDescription = i.ItemDescription,
                    Category = i.Category
                })
                .ToListAsync()
                .ConfigureAwait(false);
            result.AddRange(unstocked);
        }

        // Null Location and Lot values sort before named ones within an item.
        return result
            .OrderBy(d => d.Item, StringComparer.OrdinalIgnoreCase)
            .ThenBy(d => d.Location, StringComparer.OrdinalIgnoreCase)
            .ThenBy(d => d.Lot, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
