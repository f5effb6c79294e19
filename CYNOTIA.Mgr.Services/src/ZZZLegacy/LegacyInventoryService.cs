/*
 * Keeps stock as Inventory rows, one per location, item and lot, where a null lot is a row of its
 * own, and changes them through a few private steps that the public overloads call. Query builds
 * the row filter, ExistsAsync checks the location and item ids, and FindOrCreateLotAsync turns a
 * lot number into a lot id. AddToRowAsync and TakeFromRow change one tracked row and keep its
 * previous quantity in OldQuantity. The Do methods check their input, call these steps and then
 * save once. Results are bool, except the import entry point, which answers with a
 * LegacyImportResponse.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     This is used for <c>WMS Fusion</c> only. Inventory rows are keyed by location, item and lot;
///     the bool members report false when the location or item is unknown, a quantity is negative or
///     there is not enough on hand.
/// </summary>
[Obsolete("This is used for WMS Fusion only.")]
public class LegacyInventoryService(ManagerContext db) : ILegacyInventoryService
{
	public Task<List<Inventory>> GetInventoryAsync(int? locationId, int? itemMasterId)
	{
		// Passing false for byLot drops the lot filter, so rows of every lot are returned; a null
		// location or item id drops that filter too.
		return Query(locationId, itemMasterId, null, false).ToListAsync();
	}

	public Task<List<Inventory>> GetInventoryAsync(int? locationId, int? itemMasterId, int? lotId)
	{
		// byLot follows lotId.HasValue, so a null lotId acts like the two-argument overload and
		// returns rows of all lots, not only the rows without a lot.
		return Query(locationId, itemMasterId, lotId, lotId.HasValue).ToListAsync();
	}

	public Task<int> GetInventoryQuantityAsync(int locationId, int itemMasterId)
	{
		// Sums across every lot: a row of 5 under one lot and a row of 3 with no lot give 8. With
		// no rows the sum is 0.
		return Query(locationId, itemMasterId, null, false).SumAsync(i => i.Quantity);
	}

	public Task<int> GetInventoryQuantityAsync(int locationId, int itemMasterId, int lotId)
	{
		// byLot is true, so only that lot's rows count; in the example above the lot gives 5.
		return Query(locationId, itemMasterId, lotId, true).SumAsync(i => i.Quantity);
	}

	public async Task<bool> DeleteAllInventoryAsync()
	{
		// The rows are loaded and removed through the change tracker, then deleted in one save;
		// the result is true whenever that save completes.
		List<Inventory> all = await db.Inventories.ToListAsync().ConfigureAwait(false);
		db.Inventories.RemoveRange(all);
		await db.SaveChangesAsync().ConfigureAwait(false);
		return true;
	}

	public Task<bool> DeleteInventoryAsync(int locationId, int itemMasterId, int quantity, bool emptyLocation = false)
	{
		return DoDeleteAsync(locationId, itemMasterId, quantity, null, emptyLocation);
	}

	public Task<bool> DeleteInventoryAsync(int locationId, int itemMasterId, int quantity, int lotId, bool emptyLocation = false)
	{
		return DoDeleteAsync(locationId, itemMasterId, quantity, lotId, emptyLocation);
	}

	public Task<bool> ClearInventoryAsync(int locationId, int itemMasterId)
	{
		return DoClearAsync(locationId, itemMasterId, null, false);
	}

	public Task<bool> ClearInventoryAsync(int locationId, int itemMasterId, int lotId)
	{
		return DoClearAsync(locationId, itemMasterId, lotId, true);
	}

	public async Task<LegacyImportResponse> AddInventoryAsync(LegacyImportInventory inv)
	{
		if (inv == null)
		{
			return LegacyImportResponse.Error("Inventory data cannot be null.");
		}

		// The item is matched by item number and the location by name; the first one missing ends
		// the import with an error before anything is saved.
		ItemMaster? item = await db.ItemMasters.FirstOrDefaultAsync(i => i.ItemNumber == inv.ItemNumber).ConfigureAwait(false);

		if (item == null)
		{
			return LegacyImportResponse.Error("Item {0} not found.", inv.ItemNumber);
		}

		Location? location = await db.Locations.FirstOrDefaultAsync(l => l.Name == inv.Location).ConfigureAwait(false);

		if (location == null)
		{
			return LegacyImportResponse.Error("Location {0} not found.", inv.Location);
		}

		if (inv.Quantity < 0)
		{
			return LegacyImportResponse.Error("Quantity {0} cannot be negative.", inv.Quantity);
		}

		// The import passes no user and uses the production date as the creation time of a new
		// row; a lot number that is not blank is found or created.
		bool added = await DoAddAsync(location.Id, item.Id, inv.Quantity, null, inv.ProductionDate, inv.Lot).ConfigureAwait(false);

		return added
			? LegacyImportResponse.Success("Added {0} of item {1} to {2}.", inv.Quantity, inv.ItemNumber, inv.Location)
			: LegacyImportResponse.Error("Could not add inventory for item {0}.", inv.ItemNumber);
	}

	public Task<bool> AddInventoryAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime)
	{
		return DoAddAsync(locationId, itemMasterId, quantity, userId, createDateTime, null);
	}

	public Task<bool> AddInventoryAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, string lot)
	{
		return DoAddAsync(locationId, itemMasterId, quantity, userId, createDateTime, lot);
	}

	public async Task<bool> UpdateInventoryAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime)
	{
		// Sets an absolute quantity on the row without a lot, the same as AdjustInventoryAsync
		// without a lot.
		return await DoSetAsync(locationId, itemMasterId, quantity, userId, createDateTime, null).ConfigureAwait(false);
	}

	public async Task<bool> UpdateInventoryAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, int lotId)
	{
		// Unlike the overloads that take a lot number, an unknown lot id is not created: the call
		// returns false before anything changes.
		if (!await db.Lots.AnyAsync(l => l.Id == lotId).ConfigureAwait(false))
		{
			return false;
		}

		return await DoSetAsync(locationId, itemMasterId, quantity, userId, createDateTime, lotId).ConfigureAwait(false);
	}

	public Task<bool> MoveInventoryAsync(int fromLocationId, int toLocationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, bool emptyFromLocation = false)
	{
		return DoMoveAsync(fromLocationId, toLocationId, itemMasterId, quantity, userId, createDateTime, null, emptyFromLocation);
	}

	public Task<bool> MoveInventoryAsync(int fromLocationId, int toLocationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, int lotId, bool emptyFromLocation = false)
	{
		return DoMoveAsync(fromLocationId, toLocationId, itemMasterId, quantity, userId, createDateTime, lotId, emptyFromLocation);
	}

	public async Task<bool> AdjustInventoryAsync(int locationId, int itemMasterId, int newQuantity, int? userId, DateTime? createDateTime)
	{
		return await DoSetAsync(locationId, itemMasterId, newQuantity, userId, createDateTime, null).ConfigureAwait(false);
	}

	public async Task<bool> AdjustInventoryAsync(int locationId, int itemMasterId, int newQuantity, int? userId, DateTime? createDateTime, string lot)
	{
		// A blank lot number gives a null lot id, so the row without a lot is set. A new lot
		// number is created and saved before the quantity is set.
		int? lotId = await FindOrCreateLotAsync(lot).ConfigureAwait(false);
		return await DoSetAsync(locationId, itemMasterId, newQuantity, userId, createDateTime, lotId).ConfigureAwait(false);
	}

	// Without a lot id the rows of every lot count; with one only that lot's rows do.
	private IQueryable<Inventory> Query(int? locationId, int? itemMasterId, int? lotId, bool byLot)
	{
		IQueryable<Inventory> query = db.Inventories;

		if (locationId.HasValue)
		{
			query = query.Where(i => i.LocationId == locationId);
		}

		if (itemMasterId.HasValue)
		{
			query = query.Where(i => i.ItemMasterId == itemMasterId);
		}

		if (byLot)
		{
			// When byLot is true a null lotId is compared as well, so only rows with no lot match;
			// this is how AddToRowAsync and DoSetAsync reach the row without a lot.
			query = query.Where(i => i.LotId == lotId);
		}

		return query;
	}

	private async Task<bool> ExistsAsync(int locationId, int itemMasterId)
	{
		bool locationExists = await db.Locations.AnyAsync(l => l.Id == locationId).ConfigureAwait(false);
		// Two separate queries; both the location id and the item id must exist.
		bool itemExists = await db.ItemMasters.AnyAsync(i => i.Id == itemMasterId).ConfigureAwait(false);
		return locationExists && itemExists;
	}

	private async Task<int?> FindOrCreateLotAsync(string? lotNumber)
	{
		// Null or blank means no lot, so callers work on the row without a lot.
		if (string.IsNullOrWhiteSpace(lotNumber))
		{
			return null;
		}

		Lot? lot = await db.Lots.FirstOrDefaultAsync(l => l.LotNumber == lotNumber).ConfigureAwait(false);

		if (lot == null)
		{
			lot = new Lot { LotNumber = lotNumber };
			db.Lots.Add(lot);
			// Saved at once so the new lot has its Id before an inventory row refers to it; this
			// save is separate from the inventory save that follows.
			await db.SaveChangesAsync().ConfigureAwait(false);
		}

		return lot.Id;
	}

	private async Task<bool> DoAddAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, string? lot)
	{
		// A negative quantity or an unknown location or item returns false before any lot is
		// looked up or created.
		if (quantity < 0 || !await ExistsAsync(locationId, itemMasterId).ConfigureAwait(false))
		{
			return false;
		}

		int? lotId = await FindOrCreateLotAsync(lot).ConfigureAwait(false);
		await AddToRowAsync(locationId, itemMasterId, quantity, userId, createDateTime, lotId).ConfigureAwait(false);
		await db.SaveChangesAsync().ConfigureAwait(false);
		return true;
	}

	// Adds onto the existing row of that location, item and lot, or starts a new row.
	private async Task AddToRowAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, int? lotId)
	{
		// Matched with byLot true, so a null lotId finds only the row without a lot and never a
		// row of another lot.
		Inventory? row = await Query(locationId, itemMasterId, lotId, true).FirstOrDefaultAsync().ConfigureAwait(false);

		if (row == null)
		{
			row = new Inventory { LocationId = locationId, ItemMasterId = itemMasterId, LotId = lotId, UserId = userId };

			if (createDateTime.HasValue)
			{
				row.CreateDateTime = createDateTime.Value;
			}

			db.Inventories.Add(row);
		}

		// OldQuantity keeps the value from before the change: a row of 7 with 3 added ends with
		// OldQuantity 7 and Quantity 10. A new row starts from its initial Quantity.
		row.OldQuantity = row.Quantity;
		row.Quantity += quantity;
	}

	private async Task<bool> DoSetAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, int? lotId)
	{
		if (quantity < 0 || !await ExistsAsync(locationId, itemMasterId).ConfigureAwait(false))
		{
			return false;
		}

		// The exact row for this lot is replaced, or the row without a lot when lotId is null. A
		// missing row is created through AddToRowAsync, with the quantity as the amount added.
		Inventory? row = await Query(locationId, itemMasterId, lotId, true).FirstOrDefaultAsync().ConfigureAwait(false);

		if (row == null)
		{
			await AddToRowAsync(locationId, itemMasterId, quantity, userId, createDateTime, lotId).ConfigureAwait(false);
		}
		else
		{
			row.OldQuantity = row.Quantity;
			row.Quantity = quantity;
			// A null userId keeps the user already on the row.
			row.UserId = userId ?? row.UserId;
		}

		await db.SaveChangesAsync().ConfigureAwait(false);
		return true;
	}

	private async Task<bool> DoDeleteAsync(int locationId, int itemMasterId, int quantity, int? lotId, bool emptyLocation)
	{
		// A quantity of 0 passes this check; the row is then removed only when emptyLocation is
		// set or the row already holds 0.
		if (quantity < 0)
		{
			return false;
		}

		// Without a lot id the lot filter is dropped and only the first matching row is checked,
		// so stock spread over several lots is not added up: rows of 5 and 3 cannot meet a delete
		// of 6.
		Inventory? row = await Query(locationId, itemMasterId, lotId, lotId.HasValue).FirstOrDefaultAsync().ConfigureAwait(false);

		// Taking more than the row holds fails, so Quantity never goes below zero on this path.
		if (row == null || row.Quantity < quantity)
		{
			return false;
		}

		TakeFromRow(row, quantity, emptyLocation);
		await db.SaveChangesAsync().ConfigureAwait(false);
		return true;
	}

	// A row that reaches zero, or whose location is to be emptied, is removed.
	private void TakeFromRow(Inventory row, int quantity, bool empty)
	{
		row.OldQuantity = row.Quantity;
		// Example: with 10 on hand, taking 4 leaves 6 and keeps the row, and taking 10 leaves 0
		// and removes the row. With empty set, taking 4 still removes the row, and the 6 left are
		// removed with it.
		row.Quantity -= quantity;

		if (row.Quantity == 0 || empty)
		{
			db.Inventories.Remove(row);
		}
	}

	private async Task<bool> DoClearAsync(int locationId, int itemMasterId, int? lotId, bool byLot)
	{
		// With byLot false the rows of every lot for the location and item are removed. With byLot
		// true only the given lot's rows are removed, and a null lot id then means the rows
		// without a lot.
		List<Inventory> rows = await Query(locationId, itemMasterId, lotId, byLot).ToListAsync().ConfigureAwait(false);

		if (rows.Count == 0)
		{
			// false tells the caller there was nothing to clear.
			return false;
		}

		db.Inventories.RemoveRange(rows);
		await db.SaveChangesAsync().ConfigureAwait(false);
		return true;
	}

	private async Task<bool> DoMoveAsync(int fromLocationId, int toLocationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, int? lotId, bool emptyFromLocation)
	{
		// Only the destination location and the item are checked here; the source is checked by
		// finding a row there that holds enough.
		if (quantity < 0 || !await ExistsAsync(toLocationId, itemMasterId).ConfigureAwait(false))
		{
			return false;
		}

		Inventory? from = await Query(fromLocationId, itemMasterId, lotId, lotId.HasValue).FirstOrDefaultAsync().ConfigureAwait(false);

		if (from == null || from.Quantity < quantity)
		{
			return false;
		}

		// The destination row takes the source row's lot, so a move without a lot id still keeps
		// the stock under the lot it came from.
		int? movedLotId = from.LotId;
		TakeFromRow(from, quantity, emptyFromLocation);
		await AddToRowAsync(toLocationId, itemMasterId, quantity, userId, createDateTime, movedLotId).ConfigureAwait(false);
		// One save writes the take and the add together.
		await db.SaveChangesAsync().ConfigureAwait(false);
		return true;
	}
}
