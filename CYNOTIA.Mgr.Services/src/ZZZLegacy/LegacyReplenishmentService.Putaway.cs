/*
 * Finds replenishment putaway locations and builds putaway tasks for a user, using settings from
 * the user's group to narrow which locations and inventory rows count. GetPutawayLocationAsync
 * looks up one location by name and sums up its common-game stock as an untracked-quantity flag
 * plus a list of lot-tracked rows. GetPutawayTasksAsync selects non-primary inventory rows in the
 * default zone that hold surplus stock and turns each into a task. It then ranks each task from
 * AggregateReplenData's need data, tries to place it into suggested locations against running
 * quantity totals, and sets each destination and status. Both methods first need app settings, the
 * user and the user's group, in that order, and stop with an error when one is missing.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Extensions;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy
{
    /// <summary>
    /// [ZZZLegacy] Replenishment service implementation using DbContext
    /// </summary>
    [Obsolete("Use ReplenishmentService for the new (Facility-based, FulfillableConsolidationLine-driven) replenishment flow.")]
    public partial class LegacyReplenishmentService(
        CynotiaDbContext db,
        ISvMgr svSvc,
        IUserService userService,
        IActivityLogService activityLogService,
        IAppSettingsService appSettingsService,
        IAppSettingsDataService appSettingsDataService,
        IInventoryService inventoryService,
        IWingService wingService) : ILegacyReplenishmentService
    {
        /// <summary>
        /// Dependencies from the primary constructor: _db is queried directly, and the user,
        /// settings and wing services supply the filters the methods apply.
        /// </summary>
        private readonly CynotiaDbContext _db = db;
        private readonly ISvMgr _svSvc = svSvc;
        private readonly IUserService _userService = userService;
        private readonly IActivityLogService _activityLogService = activityLogService;
        private readonly IAppSettingsService _appSettingsService = appSettingsService;
        private readonly IAppSettingsDataService _appSettingsDataService = appSettingsDataService;
        private readonly IInventoryService _inventoryService = inventoryService;
        private readonly IWingService _wingService = wingService;

        #region Operational

        /// <summary>
        /// [ZZZLegacy] Gets a putaway location by name
        /// </summary>
        /// <returns></returns>
        public async Task<ErrorOr<LegacyReplenPutawayLocation>> GetPutawayLocationAsync(
            LegacyGetPutawayLocation data)
        {
            // When no settings record exists, the call ends with NotFound before the user is
            // looked up.
            var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

            if (appSettings == null)
            {
                return Error.NotFound("General.NotFound", $"Could not resolve app settings.");
            }


            var user = await _userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);

            if (user == null)
            {
                return Error.NotFound("General.NotFound", $"Could not find user.");
            }

            // A user group is required because every replen-put restriction below is read from
            // UserGroup.ReplenPutSettings.
            if (user.UserGroup == null)
            {
                return Error.Conflict("General.Conflict", $"User not assigned to a user group.");
            }

            // Read-only query (no tracking) that loads each location's inventories and their lots;
            // uppercasing both sides makes the name match ignore case, so "a-01" finds "A-01".
            var baseQuery = _db.Locations
                .AsNoTracking()
                .Include(l => l.Inventories)
                .ThenInclude(i => i.Lot)
                .Where(l => l.Name.ToUpper() == data.LocationName.ToUpper());

            IEnumerable<int> restrictedAreaIds = Array.Empty<int>();

            // With the area restriction on, a location only matches when its AreaId is one of the
            // user's areas; locations with a null AreaId are then excluded.
            if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByArea)
            {
                restrictedAreaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);
                // An empty area list is treated as a conflict instead of lifting the restriction,
                // so a restricted user with no areas can never get a location.
                if (restrictedAreaIds.Count() > 0)
                {
                    baseQuery = baseQuery.Where(q => q.AreaId != null && restrictedAreaIds.Contains((int)q.AreaId));
                }
                else
                {
                    return Error.Conflict("General.Conflict", $"Replen put is restricted by area and the user does not belong to any areas.");
                }
            }

            // Only the first matching location is used.
            var location = await baseQuery.FirstOrDefaultAsync().ConfigureAwait(false);

            if (location == null)
            {
                return Error.NotFound("General.NotFound", $"Location not found");
            }

            // HasQtyNotTrackedByLot is true when any common-game row has untracked quantity above
            // zero and no inventory advice that is still unexpired; a row whose advice expires
            // tomorrow does not count, while one whose advice expired yesterday does.
            var locData = new LegacyReplenPutawayLocation()
            {
                Id = location.Id,
                Name = location.Name,
                HasQtyNotTrackedByLot = location.Inventories?.Where(i =>
                    i.Game == Game.GameCommon &&
                    i.QtyNotTrackedByLot > 0 &&
                    !(i.InventoryAdvice != default && i.InventoryAdvice.ExpireDate > DateTime.UtcNow)
                ).ToList().Count() > 0,
                ExistingLots = location.Inventories?.Where(i =>
                    i.Game == Game.GameCommon &&
                    i.Lot != null &&
                    i.QtyTrackedByLot > 0 &&
                    (i.InventoryAdvice == default || i.InventoryAdvice.ExpireDate <= DateTime.UtcNow)
                ).Select(i => new LegacyReplenServiceLot()
                {
                    LocationId = i.LocationId,
                    InventoryId = i.Id,
                    LotName = i.Lot.Name,
                    LotId = i.Lot.Id,
                    QtyTracked = i.QtyTrackedByLot
                }).ToList()
            };

            // The location is returned implicitly converted to ErrorOr; a location with null
            // Inventories yields a null flag and a null lot list rather than false and an empty
            // list.
            return locData;
        }

        /// <summary>
        /// [ZZZLegacy] Gets a list of putaway locations under the preferred wing
        /// </summary>
        /// <returns></returns>
        public async Task<ErrorOr<IEnumerable<LegacyReplenPutawayTask>>> GetPutawayTasksAsync(
            LegacyGetPutawayTasks data)
        {
            // Settings are needed here because the inventory filter below uses DefaultZoneId.
            var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

            if (appSettings == null)
            {
                return Error.NotFound("General.NotFound", $"Could not resolve app settings.");
            }

            var user = await _userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);

            if (user == null)
            {
                return Error.NotFound("General.NotFound", $"Could not find user.");
            }

            if (user.UserGroup == null)
            {
                return Error.Conflict("General.Conflict", $"User not assigned to a user group.");
            }

            int? prefWingId = null;
            // With UsePreferredWing on, PreferredWingName must name an existing wing or the call
            // ends with NotFound; with it off, prefWingId stays null and no wing filter is added.
            if (user.UserGroup.ReplenPutSettings.UsePreferredWing)
            {
                var prefWing = await _wingService.GetByName(data.PreferredWingName!);

                if (prefWing == null)
                {
                    return Error.NotFound("General.NotFound", $"Wing not found.");
                }

                prefWingId = prefWing.Id;
            }

            IEnumerable<int> restrictedAreaIds = Array.Empty<int>();

            // A row qualifies when its surplus, ReserveQty - (Qty + PendingQty) + AllocatedQty, is
            // positive; for example ReserveQty 10, Qty 3, PendingQty 2 and AllocatedQty 1 give 10
            // - 5 + 1 = 6. The row must also sit in a non-primary location in the default zone.
            var baseQuery = _db.Inventories
                .AsNoTracking()
                .Include(i => i.Product)
                .Include(i => i.Product)
                .Include(i => i.Location)
                .Include(i => i.Lot)
                .ThenInclude(l => l.Product)
                .Where(i => i.Game == Game.GameCommon &&
                    i.Product != null &&
                    i.Location != null &&
                    !i.Location.IsPrimary &&
                    (i.ReserveQty - (i.Qty + i.PendingQty) + i.AllocatedQty > 0) &&
                    (i.LocationId != null) &&
                    (i.Location.ZoneId == appSettings.DefaultZoneId));

            if (user.UserGroup.ReplenPutSettings.UsePreferredWing)
            {
                baseQuery = baseQuery.Where(i => i.Location.WingId == prefWingId);
            }

            // Same area rule as GetPutawayLocationAsync, applied through each inventory's
            // location; an empty area list again ends with a conflict.
            if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByArea)
            {
                restrictedAreaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);
                if (restrictedAreaIds.Count() > 0)
                {
                    baseQuery = baseQuery.Where(q => q.Location.AreaId != null && restrictedAreaIds.Contains((int)q.Location.AreaId));
                }
                else
                {
                    return Error.Conflict("General.Conflict", $"Replen put is restricted by area and the user does not belong to any areas.");
                }
            }

            // The query runs once here; everything after this works on the in-memory list.
            var inventories = await baseQuery
                .ToListAsync().ConfigureAwait(false);

            // Supplies the outer and inner need locations used for ranking and lookups, plus the
            // priority locations that flag tasks for a warning.
            var aggregatedNeedData = await AggregateReplenData(inventories, data.UserId, data.PreferredWingName).ConfigureAwait(false);

            // Running remaining quantities used while placing tasks: the outer totals are keyed by
            // product/vendor/lot and by location, the inner totals by inventory and by location,
            // through the hash helpers below.
            Dictionary<int, float> outerInventoryRunningTotal = new();
            Dictionary<int, float> outerLocationRunningTotal = new();

            Dictionary<string, float> innerInventoryRunningTotal = new();
            Dictionary<string, float> innerLocationRunningTotal = new();

            // Outer entries come before inner ones, so when both hold the same product, vendor and
            // lot, the outer entry's SortOrder wins the rank lookup.
            var lookUpData = aggregatedNeedData.AggregatedNeedLocationsByOuter.Concat(aggregatedNeedData.AggregatedNeedLocationsByInner).ToList();
            // Locations that can be resolved as destinations: the need locations plus the priority
            // locations, with duplicates removed.
            var lookUpLocations = lookUpData.Select(l => l.Location).Concat(aggregatedNeedData.PutawayPriorityLocations).Distinct().ToList();

            // Each task starts with the full surplus as both Qty and RemainingQty, destination id
            // 0 named "0", Ready status and no suggestions; the loop below fills in the rest.
            var putTasks = inventories.Select(i => new LegacyReplenPutawayTask()
            {
                FromLocationId = i.LocationId,
                FromLocationName = i.Location != null ? i.Location.Name : String.Empty,
                ToLocationId = 0,
                ToLocationName = 0.ToString(),
                InventoryId = i.Id,
                Qty = i.ReserveQty - (i.Qty + i.PendingQty) + i.AllocatedQty,
                RemainingQty = i.ReserveQty - (i.Qty + i.PendingQty) + i.AllocatedQty,
                ProductId = i.ProductId,
                ProductSku = i.Product != null ? i.Product.SKU : String.Empty,
                GameUpcCode = i.Product != null ? i.Product.GameUpcCode : String.Empty,
                LotId = i.LotId,
                LotName = i.LotId != null && i.Lot != null ? i.Lot.Name : String.Empty,
                InventoryAdvice = null,
                FromRegionTypeName = i.Location.Type,
                FromLocationFunctionType = i.Location.FunctionType,
                Status = PutawayTaskStatus.Ready,
                FulfillableVelocityRank = 0,

                SuggestedLocations = null
            }).ToList();

            // These group flags decide whether the outer pass, the inner pass or both are tried
            // for each suggested location.
            var replenOnOuter = user.UserGroup.ReplenPutSettings.ReplenOnOuter;
            var replenOnInner = user.UserGroup.ReplenPutSettings.ReplenOnInner;

            foreach (var tsk in putTasks)
            {
                tsk.FulfillableVelocityRank = 0;

                var match = lookUpData.FirstOrDefault(
                    g => g.ProductId == tsk.ProductId &&
                        g.VendorId == tsk.VendorId &&
                        g.LotId == tsk.LotId);

                if (match != null)
                {
                    // A task with no matching need entry keeps rank 0.
                    tsk.FulfillableVelocityRank = match.SortOrder;
                }

                // A source location on the priority list copies its PutawayPriority onto the task
                // and turns the status to Warning.
                var prItem = aggregatedNeedData.PutawayPriorityLocations.FirstOrDefault(l => l.Id == tsk.FromLocationId);

                if (prItem != null)
                {
                    tsk.PutawayPriority = prItem.PutawayPriority;
                    tsk.Status = PutawayTaskStatus.Warning;
                }

                var orList = new List<ConstraintProductBin2>();

                // Keys matching the task's product, vendor and lot are gathered first, and then
                // each matching total is reduced by the task's full Qty.
                foreach (var (key, _) in outerInventoryRunningTotal)
                {
                    if (ProductMatchesConstraintArray(key, tsk.ProductId, tsk.VendorId, tsk.LotId))
                    {
                        orList.Add(new ConstraintProductBin2 { ProductId = tsk.ProductId, VendorId = tsk.VendorId, Lot = tsk.LotId });
                    }
                }

                foreach (var cs in orList)
                {
                    outerInventoryRunningTotal[GetProductBinLotHash(cs.ProductId!, cs.VendorId, cs.Lot)] -= tsk.Qty;
                }
                var irList = new List<ConstraintDomainItem>();

                // Inner keys are matched by the same three-part comparison, and each match is
                // recorded under the task's inventory id.
                foreach (var (key, _) in innerInventoryRunningTotal)
                {
                    if (DomainItemMatchesConstraintArray(key, tsk.ProductId, tsk.VendorId, tsk.LotId))
                    {
                        irList.Add(new ConstraintDomainItem { DomainItem = tsk.InventoryId });
                    }
                }

                foreach (var cs in irList)
                {
                    innerInventoryRunningTotal[GetDomainLotHash(cs.DomainItem, cs.Lot)] -= tsk.Qty;
                }

                // A task with no suggested locations skips destination choice and the status step
                // and keeps its initial values.
                if (tsk.SuggestedLocations == null)
                {
                    continue;
                }

                // Suggested locations are tried in list order; the first one that receives a
                // positive quantity becomes the destination and ends the search.
                foreach (var loc in tsk.SuggestedLocations)
                {
                    var suggestedLocation = lookUpLocations.FirstOrDefault(l => l.Id == loc.LocationId);

                    if (suggestedLocation == null)
                    {
                        continue;
                    }

                    // Outer placement needs a remaining total for the task's product/vendor/lot
                    // key, a remaining total for the location, and free bin space.
                    if (replenOnOuter &&
                        outerInventoryRunningTotal.TryGetValue(GetProductBinLotHash(tsk.ProductId, tsk.VendorId, tsk.LotId), out float outerInvRemQty) &&
                        outerLocationRunningTotal.TryGetValue(GetDomainLotHash(suggestedLocation.Id, default), out float outerLocRemQty) &&
                        loc.BinQtyRemaining > 0)
                    {
                        var availableToMove = Math.Min(tsk.RemainingQty, outerInvRemQty);
                        var capacityAtTarget = Math.Min(outerLocRemQty, loc.BinQtyRemaining);
                        // The moved quantity is the smallest of the task remainder, the product's
                        // remaining total, the location's remaining total and the bin space; for
                        // example 8, 5, 4 and 6 give min(min(8,5), min(4,6)) = 4.
                        var moveQty = Math.Min(availableToMove, capacityAtTarget);

                        // Update trackers
                        tsk.RemainingQty -= moveQty;
                        outerInventoryRunningTotal[GetProductBinLotHash(tsk.ProductId, tsk.VendorId, tsk.LotId)] -= moveQty;
                        outerLocationRunningTotal[GetDomainLotHash(loc.LocationId, default)] -= moveQty;

                        // Compares against the value read before the deduction; when the move uses
                        // up the location's total (4 of 4 above), its entry is removed, so later
                        // tasks fail the lookup and skip that location.
                        if (outerLocRemQty == moveQty)
                        {
                            outerLocationRunningTotal.Remove(GetDomainLotHash(loc.LocationId, default));
                        }

                        if (moveQty > 0)
                        {
                            tsk.ToLocationId = loc.LocationId;
                            tsk.ToLocationName = loc.LocationName;
                            tsk.ToRegionTypeName = suggestedLocation.Type;
                            tsk.ToLocationFunctionType = suggestedLocation.FunctionType;
                            tsk.ToLocationAreaName = suggestedLocation.Area?.Name;
                            break;
                        }
                    }

                    // The inner pass is reached only when the outer pass did not place anything on
                    // this location, and it also needs FulfillableInvRemaining above zero.
                    if (replenOnInner &&
                        innerInventoryRunningTotal.TryGetValue(GetDomainLotHash(tsk.InventoryId, default!), out float innerInvRemQty) &&
                        innerLocationRunningTotal.TryGetValue(GetDomainLotHash(suggestedLocation.Id, default), out float innerLocRemQty) &&
                        loc.FulfillableInvRemaining > 0 &&
                        loc.BinQtyRemaining > 0)
                    {
                        // Same arithmetic as the outer pass, but the product total comes from the
                        // inventory-keyed inner total.
                        var availableToMove = Math.Min(tsk.RemainingQty, innerInvRemQty);
                        var capacityAtTarget = Math.Min(innerLocRemQty, loc.BinQtyRemaining);
                        var moveQty = Math.Min(availableToMove, capacityAtTarget);

                        // Update trackers
                        tsk.RemainingQty -= moveQty;
                        innerInventoryRunningTotal[GetDomainLotHash(tsk.InventoryId, default!)] -= moveQty;
                        innerLocationRunningTotal[GetDomainLotHash(loc.LocationId, default)] -= moveQty;

                        if (innerLocRemQty == moveQty)
                        {
                            innerLocationRunningTotal.Remove(GetDomainLotHash(loc.LocationId, default));
                        }

                        if (moveQty > 0)
                        {
                            tsk.ToLocationId = loc.LocationId;
                            tsk.ToLocationName = loc.LocationName;
                            tsk.ToRegionTypeName = suggestedLocation.Type;
                            tsk.ToLocationFunctionType = suggestedLocation.FunctionType;
                            tsk.ToLocationAreaName = suggestedLocation.Area?.Name;
                            break;
                        }
                    }
                }

                #region Setting Status
                // som is the suggestion that became this task's destination, or null when nothing
                // was placed.
                var som = tsk.SuggestedLocations?.FirstOrDefault(l => l.LocationId == tsk.ToLocationId);
                var associatedTasks = putTasks.Where(pt => pt.FromLocationId == tsk.FromLocationId).ToList();
                // allReady holds only when every task from the same source location has at least
                // one suggestion.
                var allReady = associatedTasks.All(at => at.SuggestedLocations != default && at.SuggestedLocations.Count > 0);

                // When nothing was placed but every sibling task had suggestions, all siblings are
                // pointed back at the source location with its remaining quantity and carton/case
                // counts appended; for example 3 left with 2 cartons and 1 case gives
                // Name[3(2/1)]. Their RemainingQty is also zeroed.
                if (som == null && allReady)
                {
                    var toLoc = lookUpLocations.FirstOrDefault(l => l.Id == tsk.FromLocationId);

                    if (toLoc != null)
                    {
                        var cartons = toLoc?.Inventories.Where(i => i.Game == Game.GameCommon && i.Type == InventoryType.Carton).ToList().Count;
                        var cases = toLoc?.Inventories.Where(i => i.Game == Game.GameCommon && i.Type == InventoryType.BCase).ToList().Count;
                        var info = $"[{tsk.RemainingQty}({cartons}/{cases})]";
                        associatedTasks.ForEach(at =>
                        {
                            at.ToLocationName = toLoc!.Name + $"{info}";
                            at.ToLocationId = toLoc.Id;
                            at.RemainingQty = 0;
                            at.ToLocationFunctionType = LocationFunctionType.General;
                        });
                        continue;
                    }
                }

                else if (associatedTasks.Where(at => at.RemainingQty == 0).ToList().Count == associatedTasks.ToList().Count)
                {
                    var toLoc = lookUpLocations.FirstOrDefault(l => l.Id == som?.LocationId);

                    if (toLoc != null)
                    {
                        var cartons = toLoc?.Inventories.Where(i => i.Game == Game.GameCommon && i.Type == InventoryType.Carton).ToList().Count;
                        var cases = toLoc?.Inventories.Where(i => i.Game == Game.GameCommon && i.Type == InventoryType.BCase).ToList().Count;
                        var info = $"[Full ({cartons}/{cases})]";
                        associatedTasks.ForEach(at =>
                        {
                            at.ToLocationName = toLoc!.Name + $"{info}";
                            at.ToLocationId = toLoc.Id;
                            at.RemainingQty = 0;
                            at.ToLocationFunctionType = LocationFunctionType.General;
                        });
                        continue;
                    }
                }
                #endregion
            }

            // Tasks are returned in inventory query order; rank and priority are set as fields,
            // and the list is not sorted by them.
            return putTasks;
        }
        #endregion

        #region Replen Helper Methods

        /// <summary>
        /// Key for per-item totals: item 5 with no lot gives "5-", and with lot "L1" gives "5-L1".
        /// </summary>
        protected string GetDomainLotHash(int itemId, string? lot)
        {
            return $"{itemId}-{lot ?? String.Empty}";
        }

        /// <summary>
        /// Key for product totals, with a missing vendor written as 0: product 12, no vendor, lot
        /// "A7" gives "12-0-A7".
        /// </summary>
        protected string GetProductBinLotHash(int productId, int? vendorId, string? lot)
        {
            return $"{productId}-{vendorId ?? 0}-{lot ?? String.Empty}";
        }

        /// <summary>
        /// Splits a key on "-" and compares its three parts as text; "12-0-A7" matches product 12,
        /// vendor null or 0, lot "A7". A key whose lot contains "-" splits into more than three
        /// parts and never matches.
        /// </summary>
        protected bool ProductMatchesConstraintArray(string propName, int productId, int? vendorId, string? lot)
        {
            var arr = propName.Split("-");

            if (arr.Length != 3)
            {
                return false;
            }

            var productIdOnProp = arr[0];
            var vendorIdOnProp = arr[1];
            var lotOnProp = arr[2];

            return (productIdOnProp == productId.ToString() && vendorIdOnProp == (vendorId ?? 0).ToString() && lotOnProp == (lot ?? String.Empty));
        }

        /// <summary>
        /// Applies the same three-part text comparison as ProductMatchesConstraintArray, so a
        /// two-part key such as "5-L1" returns false.
        /// </summary>
        protected bool DomainItemMatchesConstraintArray(string propName, int productId, int? vendorId, string? lot)
        {
            var arr = propName.Split("-");

            if (arr.Length != 3)
            {
                return false;
            }

            var productIdOnProp = arr[0];
            var vendorIdOnProp = arr[1];
            var lotOnProp = arr[2];

            return (productIdOnProp == productId.ToString() && vendorIdOnProp == (vendorId ?? 0).ToString() && lotOnProp == (lot ?? String.Empty));
        }
        #endregion

        /// <summary>
        /// Output of AggregateReplenData that GetPutawayTasksAsync reads: the two need lists are
        /// joined for ranking and destination lookup, and the priority locations mark tasks with
        /// Warning.
        /// </summary>
        protected class ReplenAggregateNeedData
        {
            public List<AggregatedNeedLocation> AggregatedNeedLocationsByOuter { get; set; }
            public List<AggregatedNeedLocation> AggregatedNeedLocationsByInner { get; set; }
            public List<Location> PutawayPriorityLocations { get; set; }
        }
    }
}
