/*
 * Creates cycle count work queue tasks, either in bulk for items, locations or inventory rows, or
 * one at a time from an imported work queue record. The bulk methods reduce their input to pairs
 * of location and optional item and pass them to CreateTasksAsync. That method adds at most one
 * task per location and returns how many it added. The import path resolves names to ids, checks
 * them in a fixed order and answers with a LegacyImportResponse instead of an ErrorOr.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Legacy cycle count task creation. One task is made per location; a location that already has a
/// cycle count task is skipped.
/// </summary>
[Obsolete("This is used for WMS Fusion only.")]
public class LegacyCycleCountService(ManagerContext db) : ILegacyCycleCountService
{
	public async Task<ErrorOr<int>> CreateTasksForItemsAsync(IEnumerable<int> itemIds, int? deviceId)
	{
		// Duplicates are removed before the empty check, so a list that repeats one id counts as
		// one item.
		List<int> ids = itemIds.Distinct().ToList();

		if (ids.Count == 0)
		{
			return Error.Validation("General.Validation", "At least one item is required.");
		}

		// One pair per item found at a location; inventory rows without a location are skipped. An
		// item with no stock yields no task and no error.
		var candidates = await db.Inventories.AsNoTracking()
			.Where(i => ids.Contains(i.ItemMasterId) && i.LocationId != null)
			.Select(i => new { LocationId = i.LocationId!.Value, ItemId = (int?)i.ItemMasterId })
			.Distinct().ToListAsync().ConfigureAwait(false);

		return await CreateTasksAsync(candidates.Select(c => (c.LocationId, c.ItemId)), deviceId).ConfigureAwait(false);
	}

	public async Task<ErrorOr<int>> CreateTasksForLocationsAsync(IEnumerable<int> locationIds, int? deviceId)
	{
		List<int> ids = locationIds.Distinct().ToList();

		if (ids.Count == 0)
		{
			return Error.Validation("General.Validation", "At least one location is required.");
		}

		// Tasks made by location carry no item.
		return await CreateTasksAsync(ids.Select(id => (id, (int?)null)), deviceId).ConfigureAwait(false);
	}

	public async Task<ErrorOr<int>> CreateTasksForInventoriesAsync(IEnumerable<int> inventoryIds, int? deviceId)
	{
		List<int> ids = inventoryIds.Distinct().ToList();

		if (ids.Count == 0)
		{
			return Error.Validation("General.Validation", "At least one inventory is required.");
		}

		// Inventory ids that do not exist simply produce no pair.
		var candidates = await db.Inventories.AsNoTracking()
			.Where(i => ids.Contains(i.Id) && i.LocationId != null)
			.Select(i => new { LocationId = i.LocationId!.Value, ItemId = (int?)i.ItemMasterId })
			.ToListAsync().ConfigureAwait(false);

		return await CreateTasksAsync(candidates.Select(c => (c.LocationId, c.ItemId)), deviceId).ConfigureAwait(false);
	}

	public async Task<LegacyImportResponse> CreateTaskAsync(LegacyImportWorkQueueRecord record)
	{
		if (record == null)
		{
			return LegacyImportResponse.Error("Work queue record cannot be null.");
		}

		// The checks run location, then item, then device, then existing task, and the first
		// failure decides the response; nothing is saved on failure.
		Location? location = await db.Locations.FirstOrDefaultAsync(l => l.Name == record.Location).ConfigureAwait(false);

		if (location == null)
		{
			return LegacyImportResponse.Error("Location {0} not found.", record.Location);
		}

		int? itemId = null;

		if (!string.IsNullOrWhiteSpace(record.ItemNumber))
		{
			ItemMaster? item = await db.ItemMasters.FirstOrDefaultAsync(i => i.ItemNumber == record.ItemNumber).ConfigureAwait(false);

			if (item == null)
			{
				return LegacyImportResponse.Error("Item {0} not found.", record.ItemNumber);
			}

			itemId = item.Id;
		}

		int? deviceId = null;

		if (!string.IsNullOrWhiteSpace(record.Device))
		{
			Device? device = await db.Devices.FirstOrDefaultAsync(d => d.Name == record.Device).ConfigureAwait(false);

			if (device == null)
			{
				return LegacyImportResponse.Error("Device {0} not found.", record.Device);
			}

			deviceId = device.Id;
		}

		// Any existing task at the location counts, whatever its status, and the answer is
		// Duplicate rather than Error.
		bool exists = await db.CycleCountTasks.AnyAsync(t => t.LocationId == location.Id).ConfigureAwait(false);

		if (exists)
		{
			return LegacyImportResponse.Duplicate("Location {0} already has a cycle count task.", record.Location);
		}

		DateTime now = DateTime.UtcNow;
		// record.Source is converted through its number, so the two source enums must keep
		// matching values; Hold on the record creates the task already held.
		db.CycleCountTasks.Add(new CycleCountTask
		{
			Location = location,
			ItemMasterId = itemId,
			DeviceId = deviceId,
			Priority = record.Priority,
			Group = record.Group,
			Status = record.Hold ? WorkQueueTaskStatus.Hold : WorkQueueTaskStatus.Available,
			CreatedSource = (WorkQueueTaskCreatedSource)(int)record.Source,
			CreatedDateTime = now,
			UpdatedDateTime = now,
		});
		await db.SaveChangesAsync().ConfigureAwait(false);

		return LegacyImportResponse.Success();
	}

	private async Task<int> CreateTasksAsync(IEnumerable<(int LocationId, int? ItemId)> candidates, int? deviceId)
	{
		// Candidates are enumerated once into a list; the locations and the existing task
		// locations are each fetched in one query for the whole set.
		List<(int LocationId, int? ItemId)> list = candidates.ToList();
		List<int> locationIds = list.Select(c => c.LocationId).Distinct().ToList();
		Dictionary<int, Location> locations = await db.Locations.Where(l => locationIds.Contains(l.Id)).ToDictionaryAsync(l => l.Id).ConfigureAwait(false);
		HashSet<int> busy = (await db.CycleCountTasks.Where(t => locationIds.Contains(t.LocationId))
			.Select(t => t.LocationId).ToListAsync().ConfigureAwait(false)).ToHashSet();

		DateTime now = DateTime.UtcNow;
		int created = 0;

		foreach ((int locationId, int? itemId) in list)
		{
			// busy starts with locations that already have a task and gains each location as a
			// task is added, so a false Add skips both existing and repeated locations. For
			// example, pairs (5, item 1) and (5, item 2) give one task, for item 1 only. Unknown
			// location ids are skipped as well.
			if (!locations.TryGetValue(locationId, out Location? location) || !busy.Add(locationId))
			{
				continue;
			}

			db.CycleCountTasks.Add(new CycleCountTask
			{
				Location = location,
				ItemMasterId = itemId,
				DeviceId = deviceId,
				Status = WorkQueueTaskStatus.Available,
				CreatedSource = WorkQueueTaskCreatedSource.System,
				CreatedDateTime = now,
				UpdatedDateTime = now,
			});
			created++;
		}

		// Saves even when nothing was added; the return value is the number of new tasks, which
		// can be 0.
		await db.SaveChangesAsync().ConfigureAwait(false);
		return created;
	}
}
