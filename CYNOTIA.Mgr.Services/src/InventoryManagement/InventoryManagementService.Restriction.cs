/*
 * Narrows location and inventory queries to the areas or zones an InventoryRestriction allows, and
 * records history for the inventory a bulk move filled. Both ApplyRestriction overloads add a
 * Where clause for an Area or Zone restriction and return the query unchanged for any other
 * dimension, so callers can keep composing it. StampBulkMoveHistoriesAsync adds one HistoryLog per
 * destination inventory and writes them all with a single save at the end.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;

namespace CYNOTIA.Mgr.Services.InventoryManagement;

public partial class InventoryManagementService
{
    /// <summary>
    /// Keeps only locations inside the restriction's areas or zones; None keeps every location.
    /// </summary>
    private static IQueryable<Location> ApplyRestriction(IQueryable<Location> query, InventoryRestriction restriction)
    {
        // A location without an AreaId (or ZoneId) never passes an Area (or Zone) restriction. For
        // example, with AllowedIds {3}, a location in area 3 is kept and one with no area is
        // dropped. An empty AllowedIds under Area or Zone keeps no rows.
        var allowed = restriction.AllowedIds;
        return restriction.Dimension switch
        {
            RestrictionDimension.Area => query.Where(l => l.AreaId.HasValue && allowed.Contains(l.AreaId.Value)),
            RestrictionDimension.Zone => query.Where(l => l.ZoneId.HasValue && allowed.Contains(l.ZoneId.Value)),
            _ => query
        };
    }

    /// <summary>
    /// Keeps only inventory whose location is inside the restriction's areas or zones.
    /// </summary>
    private static IQueryable<Inventory> ApplyRestriction(IQueryable<Inventory> query, InventoryRestriction restriction)
    {
        // The same rule, reached through the inventory's Location, so inventory with no location
        // is dropped under an Area or Zone restriction.
        var allowed = restriction.AllowedIds;
        return restriction.Dimension switch
        {
            RestrictionDimension.Area => query.Where(i => i.Location != null && i.Location.AreaId.HasValue && allowed.Contains(i.Location.AreaId.Value)),
            RestrictionDimension.Zone => query.Where(i => i.Location != null && i.Location.ZoneId.HasValue && allowed.Contains(i.Location.ZoneId.Value)),
            _ => query
        };
    }

    /// <summary>
    /// Writes one move history row per destination inventory of a bulk move, with the quantity the
    /// move brought into it.
    /// </summary>
    private async Task StampBulkMoveHistoriesAsync(bool suppressHostTriggers, List<Inventory> destinationInventory,
        IReadOnlyList<InvMoveComplete> moveResults, Location sourceLocation, Location destinationLocation,
        ItemMaster? item, User? user, Device? device, string userName, bool isNewOrderManagement,
        string? reasonCode, string? notes)
    {
        // One timestamp is shared by every row of the batch, so the rows of one bulk move record
        // the same moment.
        var now = DateTime.UtcNow;
        foreach (var inventory in destinationInventory)
        {
            // Sums every move result that landed in this inventory. For example, results of 4 and
            // 6 into inventory 12 give Qty1 "10", and an inventory that no result names gets "0".
            var quantity = moveResults.Where(m => m.DestInventoryId == inventory.Id).Sum(m => m.MovedQty);
            // Under new order management, Area1 and Area2 carry the facility names rather than the
            // area names.
            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = HistoryLogRecordType.MoveComplete,
                RecordDateTime = now,
                Location1 = sourceLocation.Name,
                Location2 = destinationLocation.Name,
                ItemNumber = inventory.ItemMaster.ItemNumber,
                ItemDescription = inventory.ItemMaster.ItemDescription,
                Qty1 = quantity.ToString(),
                User = userName,
                Device = device?.Name,
                Lot = inventory.Lot?.LotNumber ?? string.Empty,
                Area1 = isNewOrderManagement
                    ? sourceLocation.Facility?.Name ?? string.Empty
                    : sourceLocation.Area?.Name ?? string.Empty,
                Area2 = isNewOrderManagement
                    ? destinationLocation.Facility?.Name ?? string.Empty
                    : destinationLocation.Area?.Name ?? string.Empty,
                Zone1 = sourceLocation.Zone?.Name ?? string.Empty,
                Zone2 = destinationLocation.Zone?.Name ?? string.Empty,
                ReasonCode = reasonCode,
                Notes = notes,
                Attributes = DescribeHostTriggerChoice(userName, suppressHostTriggers)
            });
        }

        // Rows are only added to the context in the loop and are persisted here in one save.
        await _db.SaveChangesAsync().ConfigureAwait(false);
    }
}
