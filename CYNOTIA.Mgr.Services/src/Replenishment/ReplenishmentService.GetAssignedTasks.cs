/*
 * Builds the replenishment work list for one device. It reads the tasks assigned to that device,
 * narrowed to the user's zones when required, and turns each into an AssignedReplenTask with its
 * need, stock totals, aliases and lots. Separate queries collect open-order and inventory
 * aggregates, backstock sums and alias metadata into dictionaries keyed by item id, and the main
 * loop looks each task up in them. Only after the list is built does the method write back: tasks
 * whose need is below 1 are deleted, and tasks not InProcess are released to Available with no
 * device.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Shared.Models;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using LinqKit;
using Microsoft.Extensions.Logging;
using System.Data;
using Dapper;

namespace CYNOTIA.Mgr.Services.Replenishment;

public partial class ReplenishmentService : IReplenishmentService
{
    /// <summary>
    /// Returns an error before any task query when settings, the user or the user's group is
    /// missing. Otherwise it returns a list, possibly empty. Settings are only checked for null.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<AssignedReplenTask>>> GetAssignedTasksAsync(int userId, int deviceId)
    {
        var settings = await appSettingsService.GetSettingsAsync().ConfigureAwait(false);

        if (settings is null)
            return ReplenishmentErrors.AppSettingsNotResolved;

        var user = await userService.GetUserByIdAsync(userId).ConfigureAwait(false);

        if (user is null)
            return ReplenishmentErrors.UserNotFound;

        if (user.UserGroup is null)
            return ReplenishmentErrors.UserGroupMissing;

        // A no-tracking read that loads each task's item, location and zone. The location's
        // Inventories collection is not included here.
        var stcQuery = dbContext.ReplenishmentTasks
            .AsNoTracking()
            .Include(rt => rt.ItemMaster)
            .Include(rt => rt.Location)
            .ThenInclude(l => l.Zone)
            .Where(TasksAreAssignedTo(deviceId));

        IEnumerable<int> userZoneIds = Array.Empty<int>();
        var restrictByZone = user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone;

        // The zone filter applies only when the group setting is on and the user has at least one
        // zone. A user with no zones gets every task assigned to the device, unfiltered.
        if (restrictByZone)
        {
            userZoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);

            if (userZoneIds.Any())
            {
                stcQuery = stcQuery.Where(TasksInZones(userZoneIds));
            }
        }

        var stcList = await stcQuery.ToListAsync().ConfigureAwait(false);

        // Returning early here skips every delete and update below.
        if (stcList.Count == 0)
            return Array.Empty<AssignedReplenTask>();

        var itemIds = new List<int>();
        var items = new List<CYNOTIA.Mgr.Dom.Entities.ItemMaster>();
        var backstockIdMap = new Dictionary<int, int>();

        foreach (var rt in stcList)
        {
            var itemMaster = rt.ItemMaster;

            // A task with no loaded item is left out of itemIds and the location map, so no stock
            // or alias lookups are made for its item.
            if (itemMaster is null)
                continue;

            items.Add(itemMaster);
            itemIds.Add(itemMaster.Id);

            // The map keeps one location per item, and the later task wins. For example, tasks for
            // item 5 at locations 10 and then 12 leave map[5] = 12.
            if (rt.LocationId is int backstockId)
                backstockIdMap[itemMaster.Id] = backstockId;
        }

        // The restrict flag matches the filter actually applied to the task query above.
        var aggregateNeedData = await GetAggregateNeedDataAsync(new GetAggregateNeedData
        {
            UserZoneIds = userZoneIds,
            RestrictByZone = restrictByZone && userZoneIds.Any()
        }, stcList).ConfigureAwait(false);

        // Aggregate available inventory sums.
        var invQuery = dbContext.Inventories
            .Where(i => backstockIdMap.Keys.Contains(i.ItemMasterId)
                && i.Location != null
                && ((i.Location.LocType == LocationType.BackStock)
                 || (i.Location.LocType == LocationType.Reserve)))
            .GroupBy(i => i.ItemMasterId)
            .Select(g => new
            {
                g.Key,
                TotalQuantity = g.Sum(i => i.Quantity)
            });

        // These are per-item totals over BackStock or Reserve locations. An item with no such inventory
        // has no entry.
        var invSumDict = await invQuery.ToDictionaryAsync(x => x.Key, x => x.TotalQuantity).ConfigureAwait(false);

        // Backstock inventory sums
        var backQuery = dbContext.Inventories
            .Where(i => backstockIdMap.Keys.Contains(i.ItemMasterId)
                && i.LocationId.HasValue
                && backstockIdMap.Values.Contains(i.LocationId.Value)
                && i.Location != null
                && ((i.Location.LocType == LocationType.BackStock)
                 || (i.Location.LocType == LocationType.Reserve)))
            .GroupBy(i => i.ItemMasterId)
            .Select(g => new
            {
                g.Key,
                TotalQuantity = g.Sum(i => i.Quantity)
            });

        // The location test checks the map's whole value set, not the location paired with each
        // item. So item 5's stock at location 10 is counted if any task's location is 10. An item
        // with no match has no entry, and its backQty stays 0.
        var backSumDictionary = await backQuery.ToDictionaryAsync(x => x.Key, x => x.TotalQuantity).ConfigureAwait(false);

        // need to fill the aliases here as well
        var itemMasterQuery = dbContext.ItemMasters
            .AsNoTracking()
            .Include(im => im.ItemAliases)
            .Include(im => im.ItemMetadataList)
            .Where(i => itemIds.Contains(i.Id))
            .GroupBy(i => i.Id)
            .Select(g => new
            {
                ItemMasterId = g.Key,
                Aliases = g.SelectMany(i => i.ItemAliases),
                Metadata = g.SelectMany(i => i.ItemMetadataList)
            });

        // Holds one entry per item id, carrying that item's aliases and its metadata rows.
        var itemAliasDictionary = await itemMasterQuery.ToDictionaryAsync(g => g.ItemMasterId, g => g).ConfigureAwait(false);

        var toDelete = new List<int>(); // OpenOrder need is 0 or less
        var assignedNotInProcess = new List<int>();
        var resultList = new List<AssignedReplenTask>();

        foreach (var stc in stcList)
        {
            // This is recorded before the need check, so a task deleted below can also be on this
            // list. The delete runs first, so the later update no longer finds that row.
            if (stc.Status != WorkQueueTaskStatus.InProcess)
            {
                assignedNotInProcess.Add(stc.Id);
            }

            // A task without an item gets 0 for both min and max.
            var minQty = stc.ItemMaster?.PickfaceMinQuantity ?? 0;
            var maxQty = stc.ItemMaster?.PickfaceMaxQuantity ?? 0;

            var openOrderDemand = 0;

            if (aggregateNeedData.OpenOrderSums.TryGetValue(stc.ItemMasterId, out var openOrderSum))
                openOrderDemand = openOrderSum;

            var avlInv = 0;
            if (aggregateNeedData.AvailableInventorySums.TryGetValue(stc.ItemMasterId, out var invQty))
                avlInv = invQty.AvailableQuantity;

            // With the manual flag, the stored NeededQuantity is used as is. Otherwise GetNeed
            // works from min, max, available stock and open-order demand, and the last two are 0
            // when the item is missing from the aggregate dictionaries.
            var need = stc.ManuallySpecifiedNeedQuantity
                ? stc.NeededQuantity
                : GetNeed(minQty, maxQty, avlInv, openOrderDemand);

            // The task is left out of the result, and its id is queued for deletion after the
            // loop.
            if (need < 1)
            {
                toDelete.Add(stc.Id);
                continue;
            }

            invSumDict.TryGetValue(stc.ItemMasterId, out var invQTY);

            var backQty = 0;

            if (backSumDictionary.TryGetValue(stc.ItemMasterId, out var bqty))
            {
                backQty = bqty;
            }

            var aliasList = new List<FlatItemAlias>();

            if (itemAliasDictionary.TryGetValue(stc.ItemMasterId, out var itemAlias))
            {
                foreach (var alias in itemAlias.Aliases)
                {
                    // Each alias takes the quantity of the first metadata row linked to it, or the
                    // type's default when no row links to it.
                    aliasList.Add(new FlatItemAlias
                    {
                        Id = alias.Id,
                        ItemId = stc.ItemMasterId,
                        Description = string.Empty,
                        Value = alias.Value,
                        Quantity = itemAlias.Metadata.Where(m => m.ItemAliasId == alias.Id).Select(m => m.Quantity).FirstOrDefault()
                    });
                }
            }

            var requireLot = stc.ItemMaster?.RequireLotNumber ?? false;

            // QuantityNotTrackedByLot sums lot-less rows for this item at the task's location, and
            // is 0 when Location or its Inventories is null. AvailableLots is awaited one task at
            // a time, and is empty when the task has no location.
            resultList.Add(new AssignedReplenTask
            {
                Id = stc.Id,
                Priority = stc.Priority,
                ReqQuantity = need,
                OpenOrderQuantity = openOrderDemand,
                LocationQuantity = backQty,
                LocationId = stc.LocationId,
                LocationName = stc.Location?.Name ?? "Not Set",
                LocationPickSeq = stc.Location?.PickSequence ?? 0,
                LocationZone = stc.Location?.Zone?.Name ?? string.Empty,
                ItemId = stc.ItemMasterId,
                ItemNumber = stc.ItemMaster?.ItemNumber ?? string.Empty,
                ItemDesc = stc.ItemMaster?.ItemDescription ?? string.Empty,
                ItemImageUrl = stc.ItemMaster?.ImageUrl ?? string.Empty,
                ItemCaseQuantity = stc.ItemMaster?.CaseQuantity,
                RequireLotNumber = requireLot,
                LotNumber = string.Empty,
                QuantityNotTrackedByLot = stc.Location?.Inventories?
                    .Where(i => i.ItemMasterId == stc.ItemMasterId && i.LotId is null)
                    .Sum(i => i.Quantity) ?? 0,
                NewlyTrackedLot = false,
                LotExpirationDateTime = string.Empty,
                AvailableLots = stc.LocationId.HasValue
                    ? await GetExistingLots(stc.ItemMasterId, stc.LocationId.Value)
                    : Array.Empty<ReplenInventoryLot>(),
                ItemAliases = aliasList
            });
        }

        if (toDelete.Count > 0)
        {
            // A bulk delete that runs straight against the database, outside the change tracker.
            // It runs before the release update.
            await dbContext.ReplenishmentTasks
                .Where(t => toDelete.Contains(t.Id))
                .ExecuteDeleteAsync()
                .ConfigureAwait(false);
        }

        if (assignedNotInProcess.Count > 0)
        {
            var now = DateTime.UtcNow;
            // The released tasks still appear in the returned list with the values read earlier.
            // In the database they now have no device, Available status and a UTC timestamp.
            await dbContext.ReplenishmentTasks
                .Where(q => assignedNotInProcess.Contains(q.Id))
                .ExecuteUpdateAsync(s => s
                    .SetProperty(p => p.DeviceId, o => null)
                    .SetProperty(p => p.Status, o => WorkQueueTaskStatus.Available)
                    .SetProperty(p => p.UpdatedDateTime, o => now)
                )
                .ConfigureAwait(false);
        }

        // The list converts implicitly to the ErrorOr success value.
        return resultList;
    }
}
