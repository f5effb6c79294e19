/*
 * Gathers, for a batch of replenishment tasks, the open-order quantity and the available and
 * buffered stock per item id, counting only stock in pick and replenish locations. Order sums come
 * from the order detail service, and an error result becomes an InvalidOperationException. Stock
 * is summed by three grouped database queries, one per need-calculation type (Area, Zone,
 * HomeLocation). All three write into one dictionary, so for the same item a later query
 * overwrites an earlier one.
 */
using ErrorOr;
using LinqKit;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

#pragma warning disable CS0618
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
	#region Public Methods

	/// <summary>
	/// Items with no matching inventory rows get no entry in AvailableInventorySums, so a lookup
	/// there can miss while OpenOrderSums has the item.
	/// </summary>
	private async Task<ReplenAggregateNeedData> GetAggregateNeedAmounts(List<ReplenishmentTask> tasks, GetAggregateNeedData data)
	{
		// Takes the ids of all tasks whatever their calculation type; it feeds only the open-order
		// sums.
		var itemIds = tasks.Select(t => t.ItemMasterId).ToList();
		// The query is deferred and is only extended here, so the area filter added below reaches
		// all three inventory queries, which are built after it.
		var inventoryBaseQuery = _db.Inventories.Where(i => i.Location.LocType == LocationType.Pick || i.Location.LocType == LocationType.Replenish);

		// Starts empty, but one of the two branches below always replaces it.
		Dictionary<Int32, Int32>? openOrderSums = [];

		if (data.RestrictByArea)
		{
			// Locations with a null AreaId are dropped when restricting, so their stock never
			// counts.
			inventoryBaseQuery = inventoryBaseQuery.Where(i => i.Location.AreaId != null && data.UserAreaIds.Contains(i.Location.AreaId.Value));

			var orderAreaDict = await _orderDetailService.GetTotalOpenOrderLineQtyForItemsByAreasAsync(itemIds, data.UserAreaIds, true).ConfigureAwait(false);

			// Checks for an error before reading Value; on failure the ErrorOr value is not a
			// dictionary of sums.
			if (orderAreaDict.IsError)
				throw new InvalidOperationException(orderAreaDict.FirstError.Description);
			openOrderSums = orderAreaDict.Value;
		}
		else
		{
			var openOrderSum = await _orderDetailService.GetTotalOpenOrderLineQtyForItemsAsync(itemIds, true).ConfigureAwait(false);

			if (openOrderSum.IsError)
				throw new InvalidOperationException(openOrderSum.FirstError.Description);
			openOrderSums = openOrderSum.Value;
		}

		// Shared target for all three inventory queries.
		Dictionary<Int32, InventoryQuantity> availableInventorySums = [];

		// OfType<Int32> keeps only non-null integer ids. Available counts pick locations in a
		// Picking-type area, and buffered counts every replenish location. For example, 5 units in
		// a picking area, 3 in another pick area and 10 in replenish give available 5 and buffered
		// 10.
		var areaItemIds = tasks.Where(t => t.InventoryNeedCalculationType == ReplenInventoryNeedCalculationType.Area)
							.Select(t => t.ItemMasterId)
							.OfType<Int32>();

		(await inventoryBaseQuery.Where(i => areaItemIds.Contains(i.ItemMasterId)).GroupBy(i => i.ItemMasterId)
												.Select(g => new
												{
													Key = g.Key,
													AvailableQty = g.Where(i => i.Location.LocType == LocationType.Pick && i.Location.Area != null && i.Location.Area.AreaType == AreaType.Picking)
																	 .Sum(od => od.Quantity),
													BufferedQty = g.Where(i => i.Location.LocType == LocationType.Replenish).Sum(od => od.Quantity)
												})
												.ToDictionaryAsync(g => g.Key, g => new InventoryQuantity { AvailableQuantity = g.AvailableQty, BufferedQuantity = g.BufferedQty }).ConfigureAwait(false))
													.ForEach(kvp => availableInventorySums[kvp.Key] = kvp.Value);


		var zoneItemIds = tasks.Where(t => t.InventoryNeedCalculationType == ReplenInventoryNeedCalculationType.Zone)
							 .Select(t => t.ItemMasterId)
							 .OfType<Int32>();

		// Same shape as the area query, but available counts pick locations whose zone is of type
		// Pick.
		var zoneResults = await inventoryBaseQuery.Where(i => zoneItemIds.Contains(i.ItemMasterId)).GroupBy(i => i.ItemMasterId)
											.Select(g => new
											{
												Key = g.Key,
												AvailableQty = g.Where(i => i.Location.LocType == LocationType.Pick && i.Location.Zone != null && i.Location.Zone.Type == ZoneType.Pick)
																				.Sum(od => od.Quantity),
												BufferedQty = g.Where(i => i.Location.LocType == LocationType.Replenish).Sum(od => od.Quantity)
											})
											.ToDictionaryAsync(g => g.Key, g => new InventoryQuantity { AvailableQuantity = g.AvailableQty, BufferedQuantity = g.BufferedQty }).ConfigureAwait(false);

		// Replaces any area-based entry for the same item.
		zoneResults.ForEach(kvq => availableInventorySums[kvq.Key] = kvq.Value);

		var homeLocItemIds = tasks.Where(t => t.InventoryNeedCalculationType == ReplenInventoryNeedCalculationType.HomeLocation)
								.Select(t => t.ItemMasterId)
								.OfType<Int32>();

		// Available counts only presentation stock sitting in the item's own home location; stock
		// in another item's home is not counted. Tasks whose item has no home location add nothing
		// here, so their available quantity is zero while buffered stock still counts.
		var homeLocResults = await inventoryBaseQuery.Where(i => homeLocItemIds.Contains(i.ItemMasterId)).GroupBy(i => i.ItemMasterId)
												.Select(g => new
												{
													Key = g.Key,
													AvailableQty = g.Where(i => i.Location != null &&
																				i.Location.LocType == LocationType.Pick &&
																				i.LocationId.HasValue &&
																				i.LocationId == i.ItemMaster.HomeLocationId).Sum(od => od.Quantity),
													BufferedQty = g.Where(i => i.Location != null && i.Location.LocType == LocationType.Replenish).Sum(od => od.Quantity)
												})
												.ToDictionaryAsync(g => g.Key, g => new InventoryQuantity { AvailableQuantity = g.AvailableQty, BufferedQuantity = g.BufferedQty }).ConfigureAwait(false);

		// Written last, so home-location figures win for any item that also has an area or zone
		// task.
		homeLocResults.ForEach(kvq => availableInventorySums[kvq.Key] = kvq.Value);


		var result = new ReplenAggregateNeedData
		{
			OpenOrderSums = openOrderSums,
			AvailableInventorySums = availableInventorySums
		};

		return result;
	}
	#endregion
}
#pragma warning restore CS0618
