/*
 * Provides the replenishment members that forward to differently named methods, a putaway location
 * lookup, a planner preview and an edit-distance helper. The planner works in stages: it filters
 * candidate items, wraps them in unsaved task objects to get aggregate need figures, loads
 * backstock once for all candidates, and then computes and ranks each item's proposal in memory.
 * Nothing is written to the database.
 */
using System.Linq.Expressions;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Members of ILegacyReplenishmentService whose only written copies (in
/// LegacyReplenishmentService.Tasks.cs, LegacyReplenishmentService.Putaway.cs) are taken out or
/// left out of the build, the edit distance the nearby quick assign in
/// LegacyReplenishmentService.Tasks.cs calls, and the interface names joined to the pieces that
/// implement them under another name.
/// </summary>
public partial class LegacyReplenishmentService
{
    /// <summary>
    /// An empty task type is passed on.
    /// </summary>
    public Task<ErrorOr<IEnumerable<LegacyAvailableReplenTask>>> GetAvailableTasksAsync(int userId) => GetAvailableTaskByTypeAsync(userId, string.Empty);
    public Task<ErrorOr<IEnumerable<LegacyReplenLocOverrideInventory>>> GetLocOverrideInventoryAsync(LegacyGetLocOverrideInventoryData data) => GetLocOverrideInventory(data);
    public Task<ErrorOr<IEnumerable<LegacyReplenPutawayTask>>> GetPutawayTasksAsync(LegacyGetPutawayTasks data) => GetReplenishmentItems(data);
    public Task<ErrorOr<IEnumerable<ReplenLocationItem>>> GetReplenInventoryAsync(LegacyGetReplenInventory data) => GetReplenLocationItems(data);
    public Task<ErrorOr<IEnumerable<ReplenLocation>>> GetReplenLocationsAsync(LegacyGetReplenLocations data) => GetReplenLocations(data);
    public Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetEmptyPutawayLocationsAsync(LegacyGetEmptyPutawayLocations data) => GetSuggestedEmptyPutawayLocationsAsync(data);
    public Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetAllSuggestedPutawayLocationsAsync(LegacyGetSuggestedPutawayLocations data) => GetSuggestedFromLocationsForItemId(data);
    private Task<ReplenAggregateNeedData> GetAggregateNeedDataAsync(GetAggregateNeedData data, List<ReplenishmentTask> tasks) => GetAggregateNeedAmounts(tasks, data);

    /// <summary>
    /// Looks up a scanned putaway location by name, within the user's areas when replen put is
    /// restricted by area, with the lots already stored there.
    /// </summary>
    public async Task<ErrorOr<ReplenPutawayLocation>> GetPutawayLocationAsync(LegacyGetPutawayLocation data)
    {
        // The user and their group are needed because the area restriction is a setting on the
        // group.
        var user = await _userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "Could not find user.");
        if (user.UserGroup is null)
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");

        var query = _db.Locations.AsNoTracking()
            .Include(l => l.Inventories).ThenInclude(i => i.Lot)
            .Where(l => l.Name.ToUpper() == data.LocationName.ToUpper());
        if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByArea)
        {
            var areaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);
            // When the search is restricted by area and the user has no areas, a conflict is
            // returned instead of searching with no area match.
            if (!areaIds.Any())
                return Error.Conflict("General.Conflict", "Replen put is restricted by area and the user does not belong to any areas.");
            // When the restriction applies, locations that have no area are excluded.
            query = query.Where(l => l.AreaId != null && areaIds.Contains((int)l.AreaId));
        }

        var location = await query.FirstOrDefaultAsync().ConfigureAwait(false);
        if (location is null)
            return Error.NotFound("General.NotFound", "Location not found");

        // Only stock of the requested item counts, so other items stored at the location are
        // ignored.
        var itemStock = location.Inventories.Where(i => i.ItemMasterId == data.ItemId).ToList();
        return new ReplenPutawayLocation
        {
            Id = location.Id,
            Name = location.Name,
            HasQuantityNotTrackedByLot = itemStock.Any(i => i.LotId == null && i.Quantity > 0),
            ExistingLots = itemStock.Where(i => i.Lot != null).Select(i => new ReplenInventoryLot
            {
                Id = i.Lot!.Id,
                ItemQuantity = i.Quantity,
                LotNumber = i.Lot.LotNumber,
                LotExpirationDateTime = $"{i.Lot.ExpirationDate: MM/dd/yyyy}",
                LotCreatedDateTime = i.Lot.CreatedDateTime.ToString("MM/dd/yyyy")
            }).ToList()
        };
    }

    /// <summary>
    /// Proposes a task for every active item with a min or max whose need is above zero and that
    /// has no task yet; nothing is created.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<LegacyProposedReplenTask>>> GenerateTasksForPlannerAsync(LegacyGetPlannerTaskOptions data)
    {
        // The filter lists are copied once for use in the queries. An empty list means that filter
        // does not apply.
        var pickAreaIds = data.PickAreaIds.ToList();
        var pickZoneIds = data.PickZoneIds.ToList();
        var backstockAreaIds = data.BackstockAreaIds.ToList();
        var backstockZoneIds = data.BackstockZoneIds.ToList();
        // Area calculation reads the item's area min and max. Every other calculation type reads
        // the pickface min and max.
        var byArea = data.NeedCalc == ReplenInventoryNeedCalculationType.Area;

        var items = await _db.ItemMasters.AsNoTracking()
            .Include(i => i.HomeLocation)
            .Include(i => i.ReplenishmentZone)
            .Where(i => i.IsActive && (byArea
                ? i.AreaMinQuantity > 0 || i.AreaMaxQuantity > 0
                : i.PickfaceMinQuantity > 0 || i.PickfaceMaxQuantity > 0))
            .Where(i => !_db.ReplenishmentTasks.Any(t => t.ItemMasterId == i.Id))
            .Where(i => (pickAreaIds.Count == 0 && pickZoneIds.Count == 0) || (i.HomeLocation != null
                && ((i.HomeLocation.AreaId != null && pickAreaIds.Contains((int)i.HomeLocation.AreaId))
                    || (i.HomeLocation.ZoneId != null && pickZoneIds.Contains((int)i.HomeLocation.ZoneId)))))
            .ToListAsync().ConfigureAwait(false);
        if (items.Count == 0)
            return Array.Empty<LegacyProposedReplenTask>();

        // These task objects are never added to the context. They exist only to feed the aggregate
        // need calculation.
        var tasks = items.Select(i => new ReplenishmentTask { ItemMasterId = i.Id, ItemMaster = i, InventoryNeedCalculationType = data.NeedCalc }).ToList();
        // The area flag is true only when pick areas were given.
        var needData = await GetAggregateNeedAmounts(tasks, new GetAggregateNeedData(pickAreaIds.Count > 0, pickAreaIds)).ConfigureAwait(false);

        var itemIds = items.Select(i => i.Id).ToList();
        // Backstock means positive quantity in BackStock or Reserve locations. Unlike the pick
        // filter, the area and zone filters here must both pass whenever both are given.
        var backstock = await _db.Inventories.AsNoTracking()
            .Include(i => i.Location).Include(i => i.Lot)
            .Where(i => itemIds.Contains(i.ItemMasterId) && i.Quantity > 0 && i.Location != null
                && (i.Location.LocType == LocationType.BackStock || i.Location.LocType == LocationType.Reserve)
                && (backstockAreaIds.Count == 0 || (i.Location.AreaId != null && backstockAreaIds.Contains((int)i.Location.AreaId)))
                && (backstockZoneIds.Count == 0 || (i.Location.ZoneId != null && backstockZoneIds.Contains((int)i.Location.ZoneId))))
            .ToListAsync().ConfigureAwait(false);

        var proposed = new List<LegacyProposedReplenTask>();
        foreach (var item in items)
        {
            var min = byArea ? item.AreaMinQuantity : item.PickfaceMinQuantity;
            var max = byArea ? item.AreaMaxQuantity : item.PickfaceMaxQuantity;
            // Items missing from either aggregate get the dictionary default, and missing stock
            // counts as zero available.
            var openOrders = needData.OpenOrderSums.GetValueOrDefault(item.Id);
            var stock = needData.AvailableInventorySums.GetValueOrDefault(item.Id);
            var need = GetNeed(min, max, stock?.AvailableQuantity ?? 0, openOrders);
            // Items whose need is below 1 get no proposal.
            if (need < 1)
                continue;

            var sources = backstock.Where(i => i.ItemMasterId == item.Id);
            // Sources are ordered by age, oldest first, or by lot expiration, soonest first with
            // stock that has no lot last. Otherwise the smallest quantity comes first, so stocks
            // of 40, 5 and 12 are ordered 5, 12, 40.
            sources = data.DepleteStrategy switch
            {
                ReplenBackstockDepletionStrategy.AgeOfInventory => sources.OrderBy(i => i.CreateDateTime),
                ReplenBackstockDepletionStrategy.LotExpiration => sources.OrderBy(i => i.Lot?.ExpirationDate ?? DateTime.MaxValue),
                _ => sources.OrderBy(i => i.Quantity),
            };
            // The first source in this order becomes the recommended location, and an item with no
            // backstock gets id 0 and an empty name.
            var sourceList = sources.ToList();
            proposed.Add(new LegacyProposedReplenTask
            {
                Id = item.Id,
                ItemNumber = item.ItemNumber,
                ItemDescription = item.ItemDescription ?? string.Empty,
                TaskType = data.NeedCalc,
                HomeLocationId = item.HomeLocationId,
                HomeLocation = item.HomeLocation?.Name ?? string.Empty,
                ReplenZoneId = item.ReplenishmentZoneId,
                ReplenZone = item.ReplenishmentZone?.Name ?? string.Empty,
                MinQty = min,
                MaxQty = max,
                OpenOrderQty = openOrders,
                AvailableQty = stock?.AvailableQuantity ?? 0,
                BufferedQty = stock?.BufferedQuantity ?? 0,
                BackstockQty = sourceList.Sum(i => i.Quantity),
                NeededQty = need,
                Priority = (stock?.AvailableQuantity ?? 0) <= 0 ? 1 : 10,
                RecommendedLocationId = sourceList.FirstOrDefault()?.LocationId ?? 0,
                RecommendedLocation = sourceList.FirstOrDefault()?.Location?.Name ?? string.Empty,
                SuggestedLocations = string.Join(",", sourceList.Select(i => i.Location!.Name).Distinct()),
                SuggestedLocationIdList = sourceList.Select(i => i.LocationId!.Value).Distinct().ToList()
            });
        }

        IEnumerable<LegacyProposedReplenTask> result = proposed.OrderBy(p => p.Priority).ThenBy(p => p.ItemNumber);
        // A ResultSize of zero or less returns every proposal. With 25 proposals and ResultSize
        // 10, the first 10 after sorting are returned.
        return (data.ResultSize > 0 ? result.Take(data.ResultSize) : result).ToList();
    }

    /// <summary>
    /// Edit distance between two names (insertions, deletions and substitutions of one character
    /// each), used to find the task location named most like the scanned one.
    /// </summary>
    private static int LevenshteinDistance(string source, string target)
    {
        // Only two rows of the distance table are kept. Each entry j of the starting row equals j,
        // which is the cost of building the first j target characters from an empty source.
        var previous = Enumerable.Range(0, target.Length + 1).ToArray();
        for (var i = 1; i <= source.Length; i++)
        {
            var current = new int[target.Length + 1];
            // The first column is i, which is the cost of deleting the first i source characters.
            current[0] = i;
            for (var j = 1; j <= target.Length; j++)
            {
                var cost = source[i - 1] == target[j - 1] ? 0 : 1;
                // Each cell takes the cheapest of an insertion, a deletion, or a substitution,
                // where a substitution is free if the characters match. For example, "AB1" and
                // "AB2" differ by one substitution, so their distance is 1.
                current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
            }
            previous = current;
        }
        // If the source is empty, the result is the target length, and if the target is empty, it
        // is the source length.
        return previous[target.Length];
    }
}
