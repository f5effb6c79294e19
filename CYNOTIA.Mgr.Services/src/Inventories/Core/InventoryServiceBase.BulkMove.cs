/*
 * Implements the bulk move for InventoryServiceBase. It validates the request, optionally finds or
 * creates a lot to relabel the moved stock, and then drains each source location's inventory rows
 * into matching rows at the destination. A newly created lot is saved at once so that its Id is
 * known. The stock changes themselves are written only by the final SaveChangesAsync. Destination
 * rows are loaded once and the list grows as rows are created, so several sources that land on the
 * same item and lot share one destination row.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Cmn.Extensions;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Inventories.Core
{
    public abstract partial class InventoryServiceBase
    {
        /// <summary>
        /// Takes rows oldest first at each source; a row merges into the destination row of the
        /// same item and lot or becomes a new one. Nothing is saved when any source fails.
        /// </summary>
        public virtual async Task<ErrorOr<IReadOnlyList<Models.InvMoveComplete>>> BulkMoveInventoryAsync(Models.BulkMoveInventory data) {
            if (data.Items.Count == 0) {
                return Error.Validation(description: "At least one source location must be provided.");
            }

            if (string.IsNullOrWhiteSpace(data.UpdatedBy)) {
                return Error.Validation(description: "User associated with the operation can't be blank.");
            }

            // The unknown location is rejected as the destination or as any source, before any
            // stock is read.
            var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
            if (data.DestLocId == unknownLocationId || data.Items.Any(i => i.SrcLocId == unknownLocationId)) {
                return Error.Validation(description: "Can't perform inventory operations on the " + _locationService.GetUnknownLocationName() + " location.");
            }

            // Checked across all sources, so a single bad item rejects the whole request.
            if (data.Items.Any(i => i.SrcLocId == data.DestLocId)) {
                return Error.Validation(description: "Source location and destination location can't be the same.");
            }

            // A quantity of zero passes this check; it means "move everything at that source" (see
            // remaining below).
            if (data.Items.Any(i => i.Quantity < 0)) {
                return Error.Validation(description: "Can't move inventory. Requested amount can't be negative.");
            }

            // Read untracked; only its Id is used, to stamp new destination rows.
            var toLoc = await _db.Locations.AsNoTracking().FirstOrDefaultAsync(l => l.Id == data.DestLocId).ConfigureAwait(false);
            if (toLoc == null) {
                return Error.NotFound(description: "Could not find location to move to.");
            }

            int? newLotId = null;
            // A lot is applied only when NewlyTrackedLot is set and the number returned by
            // NormalizeScan is not blank. Otherwise each moved row keeps its own LotId.
            var lotNumber = data.LotNumber.NormalizeScan();
            if (data.NewlyTrackedLot && !string.IsNullOrWhiteSpace(lotNumber)) {
                var lot = await _db.Lots.FirstOrDefaultAsync(l => l.LotNumber == lotNumber).ConfigureAwait(false);
                if (lot == null) {
                    var created = DateTime.UtcNow;
                    // A blank expiration text gives the lot a null ExpirationDate. Text that fails
                    // to parse rejects the request before the lot is added.
                    var expiration = created;
                    if (!string.IsNullOrEmpty(data.LotExpirationDateTime) && !DateTime.TryParse(data.LotExpirationDateTime, out expiration)) {
                        return Error.Validation(description: "Lot expiration date is not valid.");
                    }
                    // ToUniversalTime reads a parsed value that has no offset as local server
                    // time.
                    lot = new Lot { LotNumber = lotNumber, UpdatedBy = data.UpdatedBy, ExpirationDate = string.IsNullOrEmpty(data.LotExpirationDateTime) ? null : expiration.ToUniversalTime(), UpdatedDateTime = created, CreatedDateTime = created };
                    _db.Lots.Add(lot);
                    // Saved ahead of the final save so that lot.Id is assigned. A later rejection
                    // in this method does not remove the lot.
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                }
                newLotId = lot.Id;
            }

            // Loaded tracked, once, for the destination only. Rows created below are appended, so
            // later matches from any source find them.
            var existingTo = await _db.Inventories.Where(i => i.LocationId == data.DestLocId).ToListAsync().ConfigureAwait(false);
            var now = DateTime.UtcNow;
            var results = new List<(Inventory toInv, int movedQty)>();
            foreach (var source in data.Items) {
                // Ordered by oldest CreateDateTime, so a partial move empties older rows first.
                // Rows of every item and lot at the source are pooled together.
                var fromInv = await _db.Inventories.Where(i => i.LocationId == source.SrcLocId)
                    .OrderBy(i => i.CreateDateTime).ToListAsync().ConfigureAwait(false);
                if (!fromInv.Any()) {
                    return Error.Conflict(description: "No inventory found in source location.");
                }

                // available sums all items at the source, so the requested quantity counts units
                // across items, not units of a single item.
                var available = fromInv.Sum(i => i.Quantity);
                if (source.Quantity > available) {
                    return Error.Conflict(description: "Not enough inventory to complete the operation.");
                }

                // Example: with rows of 5 and 8 and a Quantity of 7, all 5 come from the first row
                // and 2 from the second. A Quantity of 0 sets remaining to 13 and empties the
                // location.
                var remaining = source.Quantity == 0 ? available : source.Quantity;
                foreach (var row in fromInv) {
                    if (remaining < 1) {
                        break;
                    }

                    var moved = Math.Min(row.Quantity, remaining);
                    remaining -= moved;
                    // A new lot, when set, replaces each row's own lot. Rows of one item from
                    // different lots then merge into a single destination row.
                    var lotId = newLotId ?? row.LotId;

                    // Only item and lot are compared, because existingTo already holds rows of the
                    // destination location alone.
                    var toInv = existingTo.FirstOrDefault(i => i.ItemMasterId == row.ItemMasterId && i.LotId == lotId);
                    if (toInv == null) {
                        toInv = new Inventory { LocationId = toLoc.Id, ItemMasterId = row.ItemMasterId, LotId = lotId, Quantity = 0, OldQuantity = 0, CreateDateTime = now, CreatedDateTime = now };
                        _db.Inventories.Add(toInv);
                        existingTo.Add(toInv);
                    }
                    else if (moved.AddingWillOverflow(toInv.Quantity)) {
                        return Error.Conflict(description: "Can't move inventory. Requested amount is too large.");
                    }

                    toInv.OldQuantity = toInv.Quantity;
                    toInv.Quantity += moved;
                    toInv.UserId = data.UserId;
                    toInv.UpdatedDateTime = now;
                    toInv.UpdatedBy = data.UpdatedBy;
                    // One result for each source row drained, so the same destination row can
                    // appear several times, each time with its own MovedQty.
                    results.Add((toInv, moved));

                    // A fully drained source row is deleted rather than left at zero.
                    if (moved == row.Quantity) {
                        _db.Inventories.Remove(row);
                    }
                    else {
                        row.OldQuantity = row.Quantity;
                        row.Quantity -= moved;
                        row.UserId = data.UserId;
                        row.UpdatedDateTime = now;
                        row.UpdatedBy = data.UpdatedBy;
                    }
                }
            }

            try {
                // Any exception from this save becomes the same generic Failure.
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception) {
                return Error.Failure(description: "Error moving inventory.");
            }

            // Ids are read after the save, so destination rows inserted by it report the Id the
            // save assigned.
            return results.Select(r => new Models.InvMoveComplete { DestInventoryId = r.toInv.Id, MovedQty = r.movedQty }).ToList();
        }
    }
}
