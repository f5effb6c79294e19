/*
 * Serves inventory lookups for a scanned location or item and commits puts, pulls, moves and bulk
 * moves of stock. Each read or commit first asks IsNewOrderManagementAsync which mode is active,
 * except the assignable-location read, which skips the mode and any restriction. New mode limits
 * operators by zone through their user group; legacy mode can limit the reads by area. Commits run
 * in a fixed order: validate locations and rules, resolve the operator, call IInventoryService to
 * change stock, record history, then fire the caller's legacy or new host-trigger delegate. Reads
 * fill in zero-quantity rows for home, dedicated and preferred putaway locations that hold no
 * stock.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.InventoryManagement.Models;
using MoveHistoryEntry = CYNOTIA.Mgr.Services.Inventories.Core.Models.MoveHistoryEntry;
using CYNOTIA.Mgr.Services.InventoryManagement.Models.Enums;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Search.Models.Enums;

namespace CYNOTIA.Mgr.Services.InventoryManagement;

public partial class InventoryManagementService : IInventoryManagementService
{
    /// <summary>
    /// Every query in this class uses AsNoTracking, so loaded entities are never queued for saving.
    /// The only changes this class stages itself are the HistoryLog rows added before its
    /// SaveChangesAsync calls.
    /// </summary>
    private readonly ManagerContext _db;
    /// <summary>
    /// Performs the stock changes themselves: add for put, delete for pull, move and bulk move.
    /// This class validates before each call and logs and notifies after it. For a single move, the
    /// history entry is handed to this service rather than added to _db.
    /// </summary>
    private readonly IInventoryService _newInventoryService;
    /// <summary>
    /// Read afresh on each call through IsNewOrderManagementAsync, so a settings change takes
    /// effect on the next request without rebuilding the service.
    /// </summary>
    private readonly IAppSettingsService _appSettingsService;
    /// <summary>
    /// Used here only to get the id of the Unknown system location, which GetEmptyLocationsAsync
    /// excludes.
    /// </summary>
    private readonly ILocationService _locationService;

    /// <summary>
    /// DescribeHostTriggerChoice writes this into HistoryLog.Attributes when a named operator let
    /// host triggers go out.
    /// </summary>
    private const string HostTriggersSentNote = "Host triggers sent";
    /// <summary>
    /// DescribeHostTriggerChoice writes this into HistoryLog.Attributes when a named operator
    /// suppressed host triggers.
    /// </summary>
    private const string HostTriggersSuppressedNote = "Host triggers suppressed";

    /// <summary>
    /// Only stores the four dependencies and makes no calls, so no database or settings access
    /// happens until a method runs.
    /// </summary>
    public InventoryManagementService(ManagerContext db, IInventoryService newInventoryService,
        IAppSettingsService appSettingsService, ILocationService locationService)
    {
        _db = db;
        _newInventoryService = newInventoryService;
        _appSettingsService = appSettingsService;
        _locationService = locationService;
    }

    /// <summary>
    /// This flag decides several things: zone or area restriction, whether commit-time zone checks
    /// and the mixed-lot rule apply, whether history records the Facility or the Area name, and
    /// which host-trigger delegate fires.
    /// </summary>
    private async Task<bool> IsNewOrderManagementAsync()
    {
        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        // When the settings object is null, the null-conditional gives a null that compares
        // unequal to the enum value. The result is false, so missing settings mean legacy mode.
        return settings?.PerformOrderOperationsFrom == TabletAppType.CynotiaFulfillment;
    }

    // -------------------------------------------------------------------
    // GETs
    // -------------------------------------------------------------------

    public async Task<ErrorOr<InventoryLocationResponse>> GetInventoriesLocationDataForUserAsync(
        GetInventoriesByLocationRequest data)
    {
        // Blank or whitespace-only names are refused before NormalizeScan runs, so that call never
        // sees an empty value from this path.
        if (string.IsNullOrWhiteSpace(data.LocationName))
            return Error.Validation("General.Validation", "Location name can't be blank.");

        data.LocationName = data.LocationName.NormalizeScan();

        // Both sides are upper-cased, so the match ignores case whatever the database collation
        // is. The query is only composed here; it runs at FirstOrDefaultAsync after an optional
        // restriction filter. Zone is included because the response and the placeholder rows read
        // location.Zone.Name.
        var locationQuery = _db.Locations.AsNoTracking().Include(l => l.Zone)
            .Where(l => l.Name.ToUpper() == data.LocationName.ToUpper());

        // Only one restriction source applies. New mode always uses the group's zone settings and
        // ignores RestrictByArea. Legacy mode uses area ids only when RestrictByArea is set;
        // otherwise there is no restriction.
        var isNewOrderManagement = await IsNewOrderManagementAsync().ConfigureAwait(false);

        var restriction = InventoryRestriction.None;
        if (isNewOrderManagement)
        {
            // Returns None when the operation is Unknown, when the group does not zone-restrict
            // it, or when the user has no zones. It returns an error only when no user group is
            // found.
            var resolved = await ResolveZoneRestrictionAsync(data.UserId, data.Operation).ConfigureAwait(false);
            if (resolved.IsError) return resolved.Errors;
            restriction = resolved.Value;
        }
        else if (data.RestrictByArea)
        {
            var areaIds = await GetUserAreaIdsAsync(data.UserId).ConfigureAwait(false);
            // An empty area list is an error here, unlike zones, where an empty list means
            // unrestricted. A legacy operator with no areas therefore cannot use area-restricted
            // lookups at all.
            if (areaIds.Length == 0)
                return Error.Validation("General.Validation", "User is not associated with any areas.");
            restriction = new InventoryRestriction(RestrictionDimension.Area, areaIds);
        }

        // A zone restriction is judged after the lookup so an out-of-zone
        // location gets a clear message rather than "not found".
        if (restriction.Dimension != RestrictionDimension.Zone)
            locationQuery = ApplyRestriction(locationQuery, restriction);

        // An Area restriction filters the query itself. An out-of-area location therefore surfaces
        // as the NotFound below, and the later LocationIsAllowed check then always passes. Only
        // zone restriction reaches the Conflict path. If several locations match the name
        // case-insensitively, the database picks which one comes first.
        var location = await locationQuery.FirstOrDefaultAsync().ConfigureAwait(false);
        if (location == null)
            return Error.NotFound("General.NotFound", "Could not find location");

        // A restricted operation must not expose a location outside the
        // operator's scope even if they guessed the name.
        if (!LocationIsAllowed(location, restriction))
            return Error.Conflict("General.Conflict",
                $"{location.Name} is not in one of your assigned zones.");

        // Not restricted again: the location itself has already passed the scope check, so all of
        // its stock is shown.
        var inventoryQuery = _db.Inventories.AsNoTracking()
            .Where(i => i.LocationId == location.Id);

        // The projection runs in SQL. LocationType takes Home first, then Dedicated, then the
        // location's own LocType, else 0. For example, stock at location 7 for an item whose
        // HomeLocationId is 7 reads Home even if 7 is also dedicated. Here Id and InvId both hold
        // the inventory id. An alias Quantity comes from the metadata row for that alias, or the
        // default when none matches.
        var inventories = await inventoryQuery.Select(i => new InventoryResponse
            {
                Id = i.Id,
                InvId = i.Id,
                Qty = i.Quantity,
                LotNumber = i.Lot != null ? i.Lot.LotNumber : string.Empty,
                LotExpirationDateTime = i.Lot != null && i.Lot.ExpirationDate != null
                    ? $"{i.Lot.ExpirationDate: MM/dd/yyyy}"
                    : string.Empty,
                LotCreatedDateTime = i.Lot != null ? i.Lot.CreatedDateTime.ToString("MM/dd/yyyy") : string.Empty,
                LocationId = i.LocationId ?? 0,
                LocationName = i.Location != null ? i.Location.Name : string.Empty,
                LocationType = i.ItemMaster.HomeLocationId == i.LocationId
                    ? (int)InvLocType.Home
                    : i.ItemMaster.DedicatedLocations.Any(dl => dl.Id == i.LocationId)
                        ? (int)InvLocType.Dedicated
                        : i.Location != null
                            ? (int)i.Location.LocType
                            : default,
                LocationZone = i.Location != null && i.Location.Zone != null && i.Location.Zone.Name != null
                    ? i.Location.Zone.Name
                    : string.Empty,
                HomeLocation = i.ItemMaster.HomeLocation != null ? i.ItemMaster.HomeLocation.Name : string.Empty,
                ItemId = i.ItemMasterId,
                ItemNumber = i.ItemMaster.ItemNumber,
                ItemDesc = i.ItemMaster.ItemDescription ?? string.Empty,
                ItemImageUrl = i.ItemMaster.ImageUrl ?? string.Empty,
                ItemCaseQty = i.ItemMaster.CaseQuantity,
                RequireLotNumber = i.ItemMaster.RequireLotNumber,
                ItemAliases = i.ItemMaster.ItemAliases.Select(ia => new ItemAliasResponse
                {
                    Id = ia.Id,
                    ItemId = i.ItemMasterId,
                    Description = string.Empty,
                    Value = ia.Value,
                    Quantity = i.ItemMaster.ItemMetadataList.Where(iml => iml.ItemAliasId == ia.Id)
                        .Select(iml => iml.Quantity)
                        .FirstOrDefault()
                }).ToList(),
                CreatedDate = $"{i.CreateDateTime:M/dd/yy, h:mm tt}"
            })
            .OrderByDescending(i => i.LotNumber)
            .ToListAsync()
            .ConfigureAwait(false);

        // Sorting by LotNumber happened in the database before this point, so the zero-quantity
        // rows appended below always follow the real stock rows.
        if (data.IncludeHomeOrDedicatedLocations)
        {
            // Items that have this location as home or dedicated location
            // but hold no stock here get a zero-quantity row.
            var existingItemIds = inventories.Select(inv => inv.ItemId).ToHashSet();

            // The local HashSet is translated to an IN list, so items that already have a real row
            // here are skipped and no item gets both. AsSplitQuery loads aliases, metadata and
            // dedicated locations in separate queries, avoiding one wide joined result.
            var assignedItems = await _db.ItemMasters.AsNoTracking()
                .Include(im => im.ItemAliases)
                .Include(im => im.ItemMetadataList)
                .Include(im => im.DedicatedLocations)
                .Where(im => (im.HomeLocationId == location.Id ||
                              im.DedicatedLocations.Any(dl => dl.Id == location.Id)) &&
                             !existingItemIds.Contains(im.Id))
                .AsSplitQuery()
                .ToListAsync().ConfigureAwait(false);

            foreach (var im in assignedItems)
            {
                // An item whose home and dedicated location are both this location yields a single
                // Home row, since each item is visited once.
                var locationType = im.HomeLocationId == location.Id ? InvLocType.Home : InvLocType.Dedicated;

                // Placeholder rows leave Id and InvId at their defaults and carry empty lot,
                // home-location and created-date text. A client can recognise them by Qty 0 with
                // no inventory id.
                inventories.Add(new InventoryResponse
                {
                    Qty = 0,
                    LotNumber = string.Empty,
                    LotExpirationDateTime = string.Empty,
                    LotCreatedDateTime = string.Empty,
                    LocationId = location.Id,
                    LocationName = location.Name,
                    LocationType = (int)locationType,
                    LocationZone = location.Zone?.Name ?? string.Empty,
                    HomeLocation = string.Empty,
                    ItemId = im.Id,
                    ItemNumber = im.ItemNumber,
                    ItemDesc = im.ItemDescription ?? string.Empty,
                    ItemImageUrl = im.ImageUrl ?? string.Empty,
                    ItemCaseQty = im.CaseQuantity,
                    RequireLotNumber = im.RequireLotNumber,
                    ItemAliases = im.ItemAliases.Select(ia => new ItemAliasResponse
                    {
                        Id = ia.Id,
                        ItemId = im.Id,
                        Description = string.Empty,
                        Value = ia.Value,
                        Quantity = im.ItemMetadataList.Where(iml => iml.ItemAliasId == ia.Id)
                            .Select(iml => iml.Quantity)
                            .FirstOrDefault()
                    }).ToList(),
                    CreatedDate = string.Empty,
                });
            }
        }

        // Runs after placeholders are added. A location that holds no stock but is some item's
        // home or dedicated location passes when IncludeHomeOrDedicatedLocations is set. Otherwise
        // an empty location is NotFound unless AllowEmptyInventory is true.
        if (inventories.Count == 0 && !data.AllowEmptyInventory)
            return Error.NotFound("Location is empty.");

        // Location details come from the entity found above, not from the inventory rows. The
        // header is filled even when the list is empty and AllowEmptyInventory let it through.
        return new InventoryLocationResponse
        {
            Location = new LocationResponse
            {
                Id = location.Id,
                Name = location.Name,
                LocType = (int)location.LocType,
                // An unassigned zone serialises as 0.
                ZoneId = location.ZoneId ?? 0,
                ZoneName = location.Zone?.Name ?? string.Empty,
                AllowMultipleLots = location.AllowMultipleLots
            },
            Inventories = inventories,
        };
    }

    /// <summary>
    /// Looks up item masters whose number or any alias matches the scan, ignoring case. When more
    /// than one matches, it returns only a list of candidate items. For a single match, it loads
    /// that item's stock within the operator's zone or area scope and adds zero rows for allowed
    /// home and dedicated locations. It then renumbers Id across the list and sorts by lot number
    /// descending.
    /// </summary>
    public async Task<ErrorOr<InventoryItemResponse>> GetInventoriesItemDataAsync(
        GetInventoriesByItemRequest data)
    {
        // Blank input stops here, before NormalizeScan and any query.
        if (string.IsNullOrWhiteSpace(data.ItemNumber))
            return Error.Validation("General.Validation", "Item number can't be blank.");

        data.ItemNumber = data.ItemNumber.NormalizeScan();

        // HomeLocation with its Zone and the DedicatedLocations are loaded because the placeholder
        // rows and LocationIsAllowed read them after the query. ItemMetadataList supplies the
        // alias quantities in the final ItemResponse.
        var itemMasters = await _db.ItemMasters.AsNoTracking()
            .Include(i => i.ItemMetadataList)
            .Include(i => i.HomeLocation)
            .ThenInclude(l => l.Zone)
            .Include(i => i.DedicatedLocations)
            .Where(im => im.ItemNumber.ToUpper() == data.ItemNumber.ToUpper() ||
                         im.ItemAliases.Any(ia => ia.Value.ToUpper() == data.ItemNumber.ToUpper()))
            .ToArrayAsync().ConfigureAwait(false);

        // No item number or alias matched the normalised scan.
        if (itemMasters.Length == 0)
            return Error.NotFound("General.NotFound", "No items or aliases found with matching item number.");

        List<InventoryResponse> inventories;

        // Several masters mean the scan matched more than one item, typically through a shared
        // alias. The candidate list is built from the alias record's own item set, not from
        // itemMasters. If the scan matched only item numbers, no alias exists and the error below
        // is returned.
        if (itemMasters.Length > 1)
        {
            var itemAlias = await _db.ItemAliases.AsNoTracking()
                .Include(ia => ia.ItemMasters)
                .FirstOrDefaultAsync(ia => ia.Value.ToUpper() == data.ItemNumber.ToUpper()).ConfigureAwait(false);
            if (itemAlias == null)
                return Error.NotFound("General.NotFound",
                    "Item number was matched to alias but alias was not found.");

            // Candidates carry no aliases. The caller can tell this ambiguous response apart from
            // a normal one because Item is null and Inventories is empty.
            var multAliasItems = itemAlias.ItemMasters.Select(i => new ItemResponse
            {
                Id = i.Id,
                ItemNumber = i.ItemNumber,
                ItemDescription = i.ItemDescription ?? string.Empty,
                ItemImageUrl = i.ImageUrl ?? string.Empty,
                ItemAliases = [],
                RequireLotNumber = i.RequireLotNumber
            }).ToList();

            return new InventoryItemResponse { Item = null, MultAliasItems = multAliasItems, Inventories = [] };
        }

        // Exactly one master matched, whether by number or by alias.
        var itemMaster = itemMasters.First();

        // Aliases are read through the many-to-many ItemMasters navigation, so an alias shared
        // with other items is still listed for this one.
        var itemAliases = await _db.ItemAliases.AsNoTracking()
            .Where(ia => ia.ItemMasters.Any(im => im.Id == itemMaster.Id)).ToListAsync().ConfigureAwait(false);

        var inventoryQuery = _db.Inventories.AsNoTracking()
            .Include(inv => inv.Lot)
            .Include(inv => inv.Location)
            .Include(inv => inv.ItemMaster)
            .ThenInclude(i => i.HomeLocation)
            .Include(inv => inv.ItemMaster)
            .ThenInclude(i => i.DedicatedLocations)
            .Include(inv => inv.ItemMaster)
            .ThenInclude(i => i.ItemAliases)
            .Include(inv => inv.ItemMaster)
            .ThenInclude(i => i.ItemMetadataList)
            .Where(i => i.ItemMasterId == itemMaster.Id);

        // Restriction is chosen as in the location lookup, but an empty area list produces a
        // different validation message.
        var isNewOrderManagement = await IsNewOrderManagementAsync().ConfigureAwait(false);

        var restriction = InventoryRestriction.None;
        if (isNewOrderManagement)
        {
            var resolved = await ResolveZoneRestrictionAsync(data.UserId, data.Operation).ConfigureAwait(false);
            if (resolved.IsError) return resolved.Errors;
            restriction = resolved.Value;
        }
        else if (data.RestrictByArea)
        {
            var areaIds = await GetUserAreaIdsAsync(data.UserId).ConfigureAwait(false);
            if (areaIds.Length == 0)
                return Error.Validation("General.Validation",
                    "Trying to restrict by User Areas but no Areas assigned to User");
            restriction = new InventoryRestriction(RestrictionDimension.Area, areaIds);
        }

        // Unlike the location lookup, both Zone and Area restrictions filter in SQL. Out-of-scope
        // stock for the item is silently left out instead of being refused.
        inventoryQuery = ApplyRestriction(inventoryQuery, restriction);

        // Id is not set here. It is assigned after placeholders are added so that it numbers the
        // whole list. LocationType follows the same Home, Dedicated, LocType precedence as the
        // location lookup.
        inventories = await inventoryQuery.Select(i => new InventoryResponse
            {
                InvId = i.Id,
                Qty = i.Quantity,
                LotNumber = i.Lot != null ? i.Lot.LotNumber : string.Empty,
                LotExpirationDateTime = i.Lot != null && i.Lot.ExpirationDate != null
                    ? $"{i.Lot.ExpirationDate: MM/dd/yyyy}"
                    : string.Empty,
                LotCreatedDateTime = i.Lot != null ? $"{i.Lot.CreatedDateTime: MM/dd/yyyy}" : string.Empty,
                LocationId = i.LocationId ?? 0,
                LocationName = i.Location != null ? i.Location.Name : string.Empty,
                LocationType = i.ItemMaster.HomeLocationId == i.LocationId
                    ? (int)InvLocType.Home
                    : i.ItemMaster.DedicatedLocations.Any(dl => dl.Id == i.LocationId)
                        ? (int)InvLocType.Dedicated
                        : i.Location != null
                            ? (int)i.Location.LocType
                            : default,
                LocationZone = i.Location != null && i.Location.Zone != null && i.Location.Zone.Name != null
                    ? i.Location.Zone.Name
                    : string.Empty,
                HomeLocation = i.ItemMaster.HomeLocation != null ? i.ItemMaster.HomeLocation.Name : string.Empty,
                ItemId = i.ItemMasterId,
                ItemNumber = i.ItemMaster.ItemNumber,
                ItemDesc = i.ItemMaster.ItemDescription ?? string.Empty,
                ItemImageUrl = i.ItemMaster.ImageUrl ?? string.Empty,
                ItemCaseQty = i.ItemMaster.CaseQuantity,
                RequireLotNumber = i.ItemMaster.RequireLotNumber,
                ItemAliases = i.ItemMaster.ItemAliases.Select(ia => new ItemAliasResponse
                {
                    Id = ia.Id,
                    ItemId = i.ItemMasterId,
                    Description = string.Empty,
                    Value = ia.Value,
                    Quantity = i.ItemMaster.ItemMetadataList.Where(iml => iml.ItemAliasId == ia.Id)
                        .Select(iml => iml.Quantity).FirstOrDefault()
                }).ToList(),
                CreatedDate = $"{i.CreateDateTime:M/dd/yy, h:mm tt}"
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // With no restriction, LocationIsAllowed is true, so the home row depends only on
        // HomeLocationId being set and no real row already existing there. These placeholder rows
        // leave ItemAliases empty and RequireLotNumber at its default.
        if (data.IncludeHomeOrDedicatedLocations)
        {
            // A restricted operation must not invent rows for locations
            // outside the operator's scope.
            if (itemMaster.HomeLocationId.HasValue && LocationIsAllowed(itemMaster.HomeLocation, restriction) &&
                !inventories.Any(inv => inv.LocationId == itemMaster.HomeLocationId))
                inventories.Add(new InventoryResponse
                {
                    Qty = 0,
                    LotNumber = string.Empty,
                    LotExpirationDateTime = string.Empty,
                    LotCreatedDateTime = string.Empty,
                    LocationId = itemMaster.HomeLocationId.GetValueOrDefault(),
                    LocationName = itemMaster.HomeLocation?.Name ?? string.Empty,
                    LocationType = (int)InvLocType.Home,
                    LocationZone = itemMaster.HomeLocation?.Zone?.Name ?? string.Empty,
                    HomeLocation = string.Empty,
                    ItemId = itemMaster.Id,
                    ItemNumber = itemMaster.ItemNumber,
                    ItemDesc = itemMaster.ItemDescription ?? string.Empty,
                    ItemImageUrl = itemMaster.ImageUrl ?? string.Empty,
                    ItemCaseQty = itemMaster.CaseQuantity,
                    ItemAliases = [],
                    CreatedDate = string.Empty,
                });

            // The All check reads the growing list, so a dedicated location that is also the home
            // location, or that is listed twice, gets no extra row. For example, home 5 plus
            // dedicated 5 and 8 with no stock yields Home 5 and Dedicated 8.
            if (itemMaster.DedicatedLocations.Count != 0)
                foreach (var loc in itemMaster.DedicatedLocations.Where(loc =>
                             LocationIsAllowed(loc, restriction) && inventories.All(inv => inv.LocationId != loc.Id)))
                    inventories.Add(new InventoryResponse
                    {
                        Qty = 0,
                        LotNumber = string.Empty,
                        LotExpirationDateTime = string.Empty,
                        LotCreatedDateTime = string.Empty,
                        LocationId = loc.Id,
                        LocationName = loc.Name,
                        LocationType = (int)InvLocType.Dedicated,
                        LocationZone = loc.Zone?.Name ?? string.Empty,
                        HomeLocation = string.Empty,
                        ItemId = itemMaster.Id,
                        ItemNumber = itemMaster.ItemNumber,
                        ItemDesc = itemMaster.ItemDescription ?? string.Empty,
                        ItemImageUrl = itemMaster.ImageUrl ?? string.Empty,
                        ItemCaseQty = itemMaster.CaseQuantity,
                        ItemAliases = [],
                        CreatedDate = string.Empty,
                    });
        }

        // Reached only when no stock is in scope and no allowed home or dedicated row was added.
        if (inventories.Count == 0 && !data.AllowEmptyInventory)
            return Error.NotFound("General.NotFound", "No inventory found for item " + itemMaster.ItemNumber);

        var tempId = 0;
        // Id becomes a list index from 0 in insertion order: real rows, then home, then dedicated.
        // It is not an inventory id; InvId holds that, and placeholders keep 0.
        foreach (var inv in inventories) inv.Id = tempId++;
        // OrderByDescending is stable, so equal lot numbers keep their numbering order. For
        // example, rows "B", "", "A" numbered 0, 1, 2 come out as B(0), A(2), ""(1), since an
        // empty string sorts lowest.
        inventories = inventories.OrderByDescending(i => i.LotNumber).ToList();

        // Alias quantities come from the ItemMetadataList loaded in the first query. The aliases
        // come from the separate alias query, so aliases appear even when no stock row exists.
        var item = new ItemResponse
        {
            Id = itemMaster.Id,
            ItemNumber = itemMaster.ItemNumber,
            ItemDescription = itemMaster.ItemDescription ?? string.Empty,
            ItemImageUrl = itemMaster.ImageUrl ?? string.Empty,
            ItemAliases = itemAliases.Select(ia => new ItemAliasResponse
            {
                Id = ia.Id,
                ItemId = itemMaster.Id,
                Description = string.Empty,
                Value = ia.Value,
                Quantity = itemMaster.ItemMetadataList.Where(iml => iml.ItemAliasId == ia.Id)
                    .Select(iml => iml.Quantity).FirstOrDefault()
            }).ToList(),
            RequireLotNumber = itemMaster.RequireLotNumber
        };

        // MultAliasItems is left unset on the single-match path; only the ambiguous branch fills
        // it.
        return new InventoryItemResponse { Item = item, Inventories = inventories };
    }

    /// <summary>
    /// Finds one item by number or alias, taking whichever match the database returns first,
    /// without any mode check or restriction. It lists all of that item's stock. Preferred putaway
    /// stock counts as Dedicated here. Zero rows are added for home, preferred putaway and
    /// dedicated locations, each location once. Ids are renumbered but the list is not re-sorted.
    /// </summary>
    public async Task<ErrorOr<InventoryAssignableItemResponse>> GetInventoriesForSetAssignableLocationAsync(
        GetInventoriesForAssignableItemRequest data)
    {
        // Only null or empty is refused. A whitespace-only value continues to NormalizeScan and
        // the lookup, which then most likely ends in the NotFound below.
        if (string.IsNullOrEmpty(data.ItemNumber))
            return Error.Validation("General.Validation", "Item number can't be blank.");

        data.ItemNumber = data.ItemNumber.NormalizeScan();

        // Zone is included for the home, dedicated and preferred putaway locations because each
        // placeholder row shows that zone name. AsSplitQuery keeps the several collection includes
        // from multiplying rows in one joined result.
        var itemMaster = await _db.ItemMasters.AsNoTracking()
            .AsSplitQuery()
            .Include(i => i.Inventories)
            .Include(i => i.HomeLocation)
            .ThenInclude(l => l.Zone)
            .Include(i => i.DedicatedLocations)
            .ThenInclude(l => l.Zone)
            .Include(i => i.PreferredPutawayLocation)
            .ThenInclude(l => l.Zone)
            .Where(im => im.ItemNumber.ToUpper() == data.ItemNumber.ToUpper() ||
                         im.ItemAliases.Any(ia => ia.Value.ToUpper() == data.ItemNumber.ToUpper()))
            .FirstOrDefaultAsync().ConfigureAwait(false);

        if (itemMaster is null)
            return Error.NotFound("General.NotFound", "Could not find item.");

        // LocationType precedence is Home, then Dedicated when the row sits at the preferred
        // putaway location or one of the dedicated locations, then the location's LocType. A
        // missing CaseQuantity becomes 0.
        var inventories = await _db.Inventories.AsNoTracking()
            .Where(i => i.ItemMasterId == itemMaster.Id)
            .AsSplitQuery()
            .Select(i => new AssignableItemInventoryResponse
        {
            InvId = i.Id,
            Qty = i.Quantity,
            LocationId = i.LocationId ?? 0,
            LocationName = i.Location != null ? i.Location.Name : string.Empty,
            LocationType = i.ItemMaster.HomeLocationId == i.LocationId
                ? (int)InvLocType.Home
                : (i.ItemMaster.PreferredPutawayLocationId == i.LocationId ||
                   (i.Location != null && i.ItemMaster.DedicatedLocations.Contains(i.Location)))
                    ? (int)InvLocType.Dedicated
                    : i.Location != null
                        ? (int)i.Location.LocType
                        : default,
            LocationZone = i.Location != null && i.Location.Zone != null ? i.Location.Zone.Name : string.Empty,
            ItemId = i.ItemMasterId,
            ItemNumber = i.ItemMaster.ItemNumber,
            ItemDesc = i.ItemMaster.ItemDescription ?? string.Empty,
            ItemImageUrl = i.ItemMaster.ImageUrl ?? string.Empty,
            ItemCaseQty = i.ItemMaster.CaseQuantity ?? 0
        }).ToListAsync().ConfigureAwait(false);

        // Adds a home row only when no real row sits there. Each later check also sees this row,
        // which gives the Home label priority over the others.
        if (itemMaster.HomeLocationId is not null && inventories.All(inv => inv.LocationId != itemMaster.HomeLocationId))
            inventories.Add(new AssignableItemInventoryResponse
            {
                Qty = 0,
                LocationId = itemMaster.HomeLocationId.GetValueOrDefault(),
                LocationName = itemMaster.HomeLocation?.Name ?? string.Empty,
                LocationType = (int)InvLocType.Home,
                LocationZone = itemMaster.HomeLocation?.Zone?.Name ?? string.Empty,
                ItemId = itemMaster.Id,
                ItemNumber = itemMaster.ItemNumber,
                ItemDesc = itemMaster.ItemDescription ?? string.Empty,
                ItemImageUrl = itemMaster.ImageUrl ?? string.Empty,
                ItemCaseQty = itemMaster.CaseQuantity ?? 0,
            });

        // A preferred putaway location equal to the home location gets no second row. For example,
        // home 5 and preferred putaway 5 with no stock give one Home row.
        if (itemMaster.PreferredPutawayLocationId is not null &&
            inventories.All(inv => inv.LocationId != itemMaster.PreferredPutawayLocationId))
            inventories.Add(new AssignableItemInventoryResponse
            {
                Qty = 0,
                LocationId = itemMaster.PreferredPutawayLocationId.GetValueOrDefault(),
                LocationName = itemMaster.PreferredPutawayLocation?.Name ?? string.Empty,
                LocationType = (int)InvLocType.Dedicated,
                LocationZone = itemMaster.PreferredPutawayLocation?.Zone?.Name ?? string.Empty,
                ItemId = itemMaster.Id,
                ItemNumber = itemMaster.ItemNumber,
                ItemDesc = itemMaster.ItemDescription ?? string.Empty,
                ItemImageUrl = itemMaster.ImageUrl ?? string.Empty,
                ItemCaseQty = itemMaster.CaseQuantity ?? 0,
            });

        // The predicate reads the list as rows are added, so a dedicated location already covered
        // by stock, home or preferred putaway is skipped, and a duplicate dedicated entry gets
        // only one row.
        if (itemMaster.DedicatedLocations.Count != 0)
            foreach (var loc in itemMaster.DedicatedLocations.Where(loc =>
                         inventories.All(inv => inv.LocationId != loc.Id)))
                inventories.Add(new AssignableItemInventoryResponse
                {
                    Qty = 0,
                    LocationId = loc.Id,
                    LocationName = loc?.Name ?? "",
                    LocationType = (int)InvLocType.Dedicated,
                    LocationZone = loc?.Zone?.Name ?? string.Empty,
                    ItemId = itemMaster.Id,
                    ItemNumber = itemMaster.ItemNumber,
                    ItemDesc = itemMaster.ItemDescription ?? string.Empty,
                    ItemImageUrl = itemMaster.ImageUrl ?? string.Empty,
                    ItemCaseQty = itemMaster.CaseQuantity ?? 0,
                });

        // Any item with a home location always has at least one row at this point. NotFound
        // therefore arises only when the item has no stock and no home, preferred putaway or
        // dedicated location.
        if (inventories.Count == 0 && !data.AllowEmptyInventory)
            return Error.NotFound("General.NotFound", "No inventory found for item " + itemMaster.ItemNumber);

        var tempId = 0;
        // Ids run from 0 in list order: stock rows in database order, then the home, preferred
        // putaway and dedicated placeholders.
        foreach (var inv in inventories) inv.Id = tempId++;

        // The item header carries no aliases or lot flag, unlike ItemResponse in the item lookup.
        var item = new AssignableItemResponse
        {
            Id = itemMaster.Id,
            ItemNumber = itemMaster.ItemNumber,
            ItemDescription = itemMaster.ItemDescription ?? string.Empty,
            ItemImageUrl = itemMaster.ImageUrl ?? string.Empty,
        };

        return new InventoryAssignableItemResponse { Item = item, Inventories = inventories };
    }

    /// <summary>
    /// The Dimension says which location id, AreaId or ZoneId, to compare against AllowedIds. The
    /// same value drives the SQL filter in ApplyRestriction and the in-memory check in
    /// LocationIsAllowed, so both judge a location the same way.
    /// </summary>
    private sealed record InventoryRestriction(RestrictionDimension Dimension, int[] AllowedIds)
    {
        /// <summary>
        /// One shared instance with an empty id list. Because its Dimension is None,
        /// LocationIsAllowed returns true for every location under it.
        /// </summary>
        public static InventoryRestriction None { get; } = new(RestrictionDimension.None, []);
    }

    /// <summary>
    /// The dimension decides which foreign key of a location a restriction compares.
    /// </summary>
    private enum RestrictionDimension
    {
        /// <summary>
        /// The first member, so the enum's default value also means no restriction.
        /// </summary>
        None,
        Area,
        Zone
    }

    /// <summary>
    /// Returns up to five empty locations within the operator's zone
    /// restriction. With no operation there is no restriction.
    /// </summary>
    public async Task<ErrorOr<List<EmptyLocationResponse>>> GetEmptyLocationsAsync(
        GetEmptyLocationsRequest data)
    {
        // The mode is read only to choose zone restriction. Legacy mode applies no area
        // restriction here, so every qualifying location is a candidate.
        var isNewOrderManagement = await IsNewOrderManagementAsync().ConfigureAwait(false);

        var restriction = InventoryRestriction.None;
        if (isNewOrderManagement)
        {
            var resolved = await ResolveZoneRestrictionAsync(data.UserId, data.Operation)
                .ConfigureAwait(false);
            // A user with no user group gets the validation error instead of a list.
            if (resolved.IsError) return resolved.Errors;

            restriction = resolved.Value;
        }

        // The Unknown system location is never offered as an empty location.
        var unknownLocationId = await _locationService.GetUnknownLocationIdAsync()
            .ConfigureAwait(false);

        // Candidates have no inventory rows, are Pick locations and are not the Unknown location.
        // After the restriction, Take(5) runs without an ordering, so which five come back is up
        // to the database. No match gives an empty list, not an error.
        var results = await ApplyRestriction(
                _db.Locations.AsNoTracking()
                    .Where(l => l.Inventories.Count == 0 && l.LocType == LocationType.Pick &&
                                l.Id != unknownLocationId),
                restriction)
            .Select(l => new EmptyLocationResponse
            {
                LocationId = l.Id,
                LocationName = l.Name,
                ZoneName = l.Zone != null && l.Zone.Name != null ? l.Zone.Name : string.Empty
            })
            .Take(5)
            .ToListAsync()
            .ConfigureAwait(false);

        return results;
    }

    // -------------------------------------------------------------------
    // COMMITS
    // -------------------------------------------------------------------

    /// <summary>
    /// Puts inventory away via the new inventory stack, logs the history and
    /// sends the put message to the host unless host triggers are suppressed.
    /// </summary>
    public async Task<ErrorOr<Success>> CommitInventoryPutAsync(CommitInventoryPutRequest data,
        Action<PutComplete> legacyHostTrigger, Action<InventoryPutComplete> newHostTrigger)
    {
        // Order matters. Location and restriction checks run, then the placement rules, then name
        // resolution, all before AddInventoryAsync. A refusal at any of these steps leaves stock
        // unchanged.
        var isNewOrderManagement = await IsNewOrderManagementAsync().ConfigureAwait(false);

        // Inventories are included so the single-item rule below can see what the location already
        // holds.
        var location = await _db.Locations.AsNoTracking().Include(l => l.Inventories)
            .FirstOrDefaultAsync(l => l.Id == data.LocationId).ConfigureAwait(false);
        if (location == null)
            return Error.NotFound("General.NotFound", "Could not find location.");

        // A no-op in legacy mode. In new mode it refuses the put when the location's zone is not
        // among the operator's zones.
        var restricted = await EnsureLocationsAllowedAsync(data.UserId, data.OperatorName,
            InventoryOperationType.Put, isNewOrderManagement, [location.Id]).ConfigureAwait(false);
        if (restricted.IsError) return restricted;

        var locationItemIds = location.Inventories.Select(i => i.ItemMasterId);

        // Example: a location with MultipleItems false holding item 12 accepts another put of item
        // 12 but refuses item 30. An empty location accepts any item.
        if (!location.MultipleItems && locationItemIds.Any() && !locationItemIds.Contains(data.ItemId))
            return Error.Validation("General.Validation",
                "Multiple items not supported at this location and this location does not contain this item.");

        // This applies only in new mode, for a non-blank lot, at a location that disallows
        // multiple lots. Example: the location holds item 12 on lot L1, so a put of item 12 on lot
        // L2 is refused, while lot L1 or another item passes. Stock with no lot never counts as a
        // different lot.
        if (!location.AllowMultipleLots && !string.IsNullOrWhiteSpace(data.LotNumber) &&
            isNewOrderManagement &&
            await LocationHasDifferentLotAsync(location.Id, data.ItemId, data.LotNumber).ConfigureAwait(false))
            return Error.Validation("General.Validation", MixedLotsNotAllowedMessage);

        // Must succeed before stock changes. The returned name is stamped as UpdatedBy and written
        // as the history User.
        var userNameResult = await ResolveOperatorNameAsync(data.UserId, data.OperatorName)
            .ConfigureAwait(false);
        if (userNameResult.IsError) return userNameResult.Errors;

        var userName = userNameResult.Value;

        // The result value is used below as the id of the inventory row that received the stock.
        var addInventoryResult = await _newInventoryService.AddInventoryAsync(new AddOrUpdateInventory
        {
            ItemId = data.ItemId,
            LocationId = data.LocationId,
            Quantity = data.Quantity,
            LotNumber = data.LotNumber,
            LotExpirationDateTime = data.LotExpirationDateTime,
            UserId = data.UserId,
            UpdatedBy = userName
        }).ConfigureAwait(false);
        if (addInventoryResult.IsError) return addInventoryResult.Errors;

        // Reloads the changed row with the location's Area, Zone and Facility, the item's Client
        // and the Lot. The history entry and host message read these, and OldQuantity here becomes
        // the history Qty2.
        var putCompleteInventory = await _db.Inventories.AsNoTracking()
            .Include(inv => inv.Location)
            .ThenInclude(l => l.Area)
            .Include(inv => inv.Location)
            .ThenInclude(l => l.Zone)
            .Include(inv => inv.Location)
            .ThenInclude(l => l.Facility)
            .Include(inv => inv.ItemMaster)
            .ThenInclude(i => i.Client)
            .Include(inv => inv.Lot)
            .FirstOrDefaultAsync(inv => inv.Id == addInventoryResult.Value).ConfigureAwait(false);
        // By this point AddInventoryAsync has already succeeded, so this error returns with no
        // history entry and no host message.
        if (putCompleteInventory == null)
            return Error.NotFound("General.NotFound", "Inventory that was operated on could not be found.");

        // Device and user may be missing. Every later read of them uses null-conditional access
        // and falls back to null or empty text.
        var device =
            await _db.Devices.AsNoTracking().FirstOrDefaultAsync(d => d.Id == data.DeviceId).ConfigureAwait(false);
        var user = await _db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == data.UserId).ConfigureAwait(false);

        // Qty1 is the quantity put and Qty2 is the inventory's OldQuantity. Area1 holds the
        // facility name in new mode and the area name in legacy mode. Attributes stays null unless
        // an operator was named.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Location1 = putCompleteInventory.Location.Name,
            ItemNumber = putCompleteInventory.ItemMaster.ItemNumber,
            ItemDescription = putCompleteInventory.ItemMaster.ItemDescription,
            Qty1 = data.Quantity.ToString(),
            Qty2 = putCompleteInventory.OldQuantity.ToString(),
            User = userName,
            Device = device?.Name,
            RecordDateTime = DateTime.UtcNow,
            Lot = putCompleteInventory.Lot?.LotNumber ?? string.Empty,
            Type = HistoryLogRecordType.PutComplete,
            Area1 = isNewOrderManagement
                ? putCompleteInventory.Location.Facility?.Name ?? string.Empty
                : putCompleteInventory.Location.Area?.Name ?? string.Empty,
            Zone1 = putCompleteInventory.Location.Zone?.Name ?? string.Empty,
            ReasonCode = data.ReasonCode,
            Notes = data.Notes,
            Attributes = DescribeHostTriggerChoice(data.OperatorName, data.SuppressHostTriggers)
        });

        // Saving comes before the trigger, so a failed save throws before any host message is
        // sent.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        if (!data.SuppressHostTriggers)
        {
            // Exactly one delegate fires, chosen by the mode read at the start, so the message
            // format matches the rules this put was checked under.
            EmitPutComplete(isNewOrderManagement, data, putCompleteInventory, user, device, legacyHostTrigger,
                newHostTrigger);
        }

        return Result.Success;
    }

    /// <summary>
    /// Pulls stock out of a location via the new inventory stack, logs the
    /// history and notifies the host unless host triggers are suppressed.
    /// </summary>
    public async Task<ErrorOr<Success>> CommitInventoryPullAsync(CommitInventoryPullRequest data,
        Action<PullComplete> legacyHostTrigger, Action<InventoryPullComplete> newHostTrigger)
    {
        // Pull runs no placement rules; the only check before the stock change is the zone
        // restriction.
        var isNewOrderManagement = await IsNewOrderManagementAsync().ConfigureAwait(false);

        // The location is not loaded first. EnsureLocationsAllowedAsync ignores ids it cannot
        // find, so an unknown location passes this check and reaches DeleteInventoryAsync.
        var restricted = await EnsureLocationsAllowedAsync(data.UserId, data.OperatorName,
            InventoryOperationType.Pull, isNewOrderManagement, [data.LocationId]).ConfigureAwait(false);
        if (restricted.IsError) return restricted;

        // Errors from the delete, such as a failed stock change, return before anything is logged
        // or sent.
        var pull = await _newInventoryService.DeleteInventoryAsync(new DeleteInventory
        {
            ItemId = data.ItemId,
            LocationId = data.LocationId,
            Quantity = data.Quantity,
            LotNumber = data.LotNumber,
            UserId = data.UserId
        }).ConfigureAwait(false);
        if (pull.IsError) return pull.Errors;

        // Item and location are read after the pull and may be null. The history entry and trigger
        // therefore use null-conditional access throughout.
        var item = await _db.ItemMasters.AsNoTracking()
            .Include(i => i.Client)
            .FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);

        var location = await _db.Locations.AsNoTracking()
            .Include(l => l.Area)
            .Include(l => l.Zone)
            .Include(l => l.Facility)
            .FirstOrDefaultAsync(l => l.Id == data.LocationId).ConfigureAwait(false);

        var device =
            await _db.Devices.AsNoTracking().FirstOrDefaultAsync(d => d.Id == data.DeviceId).ConfigureAwait(false);
        var user = await _db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == data.UserId).ConfigureAwait(false);

        // Unlike put, the user is OperatorName or else the device's last user name, and Qty2 is
        // the caller-supplied AvailableQuantity rather than a value read back from the database.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Location1 = location?.Name ?? string.Empty,
            ItemNumber = item?.ItemNumber ?? string.Empty,
            ItemDescription = item?.ItemDescription ?? string.Empty,
            Qty1 = data.Quantity.ToString(),
            Qty2 = data.AvailableQuantity.ToString(),
            User = data.OperatorName ?? device?.LastUserName,
            Device = device?.Name,
            RecordDateTime = DateTime.UtcNow,
            Lot = data.LotNumber,
            Type = HistoryLogRecordType.PullComplete,
            Area1 = isNewOrderManagement
                ? location?.Facility?.Name ?? string.Empty
                : location?.Area?.Name ?? string.Empty,
            Zone1 = location?.Zone?.Name ?? string.Empty,
            ReasonCode = data.ReasonCode,
            Notes = data.Notes,
            Attributes = DescribeHostTriggerChoice(data.OperatorName, data.SuppressHostTriggers)
        });

        // This save persists only the history row added above, and it happens before the trigger.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        if (!data.SuppressHostTriggers)
        {
            EmitPullComplete(isNewOrderManagement, data, item, location, user, device, legacyHostTrigger,
                newHostTrigger);
        }

        return Result.Success;
    }

    /// <summary>
    /// Moves inventory between two locations via the new inventory stack,
    /// handing it the history entry to persist, and notifies the host unless
    /// host triggers are suppressed.
    /// </summary>
    public async Task<ErrorOr<Success>> CommitInventoryMoveAsync(CommitInventoryMoveRequest data,
        Action<MoveComplete> legacyHostTrigger, Action<InventoryMoveComplete> newHostTrigger)
    {
        // Both locations are loaded and checked before any change. Placement rules are judged only
        // against the destination, since the source is being emptied rather than filled.
        var isNewOrderManagement = await IsNewOrderManagementAsync().ConfigureAwait(false);

        var sourceLocation = await _db.Locations.AsNoTracking()
            .Include(l => l.Area)
            .Include(l => l.Zone)
            .Include(l => l.Facility)
            .FirstOrDefaultAsync(l => l.Id == data.SourceLocationId).ConfigureAwait(false);
        if (sourceLocation == null)
            return Error.NotFound("General.NotFound", "Could not find source location.");

        // The destination carries its Inventories for the single-item rule. The Area, Zone and
        // Facility of both locations feed the history entry and host message.
        var destinationLocation = await _db.Locations.AsNoTracking().Include(l => l.Inventories)
            .Include(l => l.Area)
            .Include(l => l.Zone)
            .Include(l => l.Facility)
            .FirstOrDefaultAsync(l => l.Id == data.DestinationLocationId).ConfigureAwait(false);
        if (destinationLocation == null)
            return Error.NotFound("General.NotFound", "Could not find destination location.");

        // Both ends must lie in the operator's zones. For example, with allowed zone 2, a move
        // from zone 2 to zone 3 is refused before stock moves.
        var restricted = await EnsureLocationsAllowedAsync(data.UserId, data.OperatorName,
            InventoryOperationType.Move, isNewOrderManagement,
            [sourceLocation.Id, destinationLocation.Id]).ConfigureAwait(false);
        if (restricted.IsError) return restricted;

        var locationItemIds = destinationLocation.Inventories.Select(i => i.ItemMasterId);

        // Same rule as put, applied to the destination. Moving item 30 into a single-item location
        // that holds item 12 is refused.
        if (!destinationLocation.MultipleItems && locationItemIds.Any() &&
            !locationItemIds.Contains(data.ItemId))
            return Error.Validation("General.Validation",
                "Multiple items not supported at this location and this location does not contain this item.");

        if (!destinationLocation.AllowMultipleLots && !string.IsNullOrWhiteSpace(data.LotNumber) &&
            isNewOrderManagement &&
            await LocationHasDifferentLotAsync(destinationLocation.Id, data.ItemId, data.LotNumber)
                .ConfigureAwait(false))
            return Error.Validation("General.Validation", MixedLotsNotAllowedMessage);

        // The call stops the move when neither an operator name nor a stored user name exists.
        // UpdatedBy and the history User use OperatorName or the device's last user.
        var userNameResult = await ResolveOperatorNameAsync(data.UserId, data.OperatorName)
            .ConfigureAwait(false);
        if (userNameResult.IsError) return userNameResult.Errors;

        // Item, device and user are read before the move so the history entry can be built up
        // front and handed to MoveInventoryAsync.
        var item = await _db.ItemMasters.AsNoTracking()
            .Include(i => i.Client)
            .FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);

        var device =
            await _db.Devices.AsNoTracking().FirstOrDefaultAsync(d => d.Id == data.DeviceId).ConfigureAwait(false);
        var user = await _db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == data.UserId).ConfigureAwait(false);

        var moveResult = await _newInventoryService.MoveInventoryAsync(new MoveInventory
        {
            ItemId = data.ItemId,
            SrcLocId = data.SourceLocationId,
            DstLocId = data.DestinationLocationId,
            Quantity = data.Quantity,
            NewlyTrackedLot = data.NewlyTrackedLot,
            LotNumber = data.LotNumber,
            LotExpirationDateTime = data.LotExpirationDateTime,
            UserId = data.UserId,
            UpdatedBy = data.OperatorName ?? device?.LastUserName ?? string.Empty,
            // Pre-assembled here; Core only persists it.
            HistoryEntries =
            [
                new MoveHistoryEntry
                {
                    // The history entry records only Qty1, the moved quantity. Area1 and Area2
                    // hold facility names in new mode and area names in legacy mode. No
                    // SaveChangesAsync is called in this method.
                    Type = HistoryLogRecordType.MoveComplete,
                    Location1 = sourceLocation.Name ?? string.Empty,
                    Location2 = destinationLocation.Name ?? string.Empty,
                    ItemNumber = item?.ItemNumber ?? string.Empty,
                    ItemDescription = item?.ItemDescription ?? string.Empty,
                    Qty1 = data.Quantity.ToString(),
                    User = data.OperatorName ?? device?.LastUserName,
                    Device = device?.Name,
                    Lot = data.LotNumber,
                    Area1 = isNewOrderManagement
                        ? sourceLocation.Facility?.Name ?? string.Empty
                        : sourceLocation.Area?.Name ?? string.Empty,
                    Area2 = isNewOrderManagement
                        ? destinationLocation.Facility?.Name ?? string.Empty
                        : destinationLocation.Area?.Name ?? string.Empty,
                    Zone1 = sourceLocation.Zone?.Name ?? string.Empty,
                    Zone2 = destinationLocation.Zone?.Name ?? string.Empty,
                    ReasonCode = data.ReasonCode,
                    Notes = data.Notes
                }
            ]
        }).ConfigureAwait(false);
        // On failure no host message goes out. Whether the history entry was stored depends on
        // MoveInventoryAsync.
        if (moveResult.IsError) return moveResult.Errors;

        if (!data.SuppressHostTriggers)
        {
            // Sends a single message for the whole move. In new mode the source and destination
            // positions are built from the locations loaded above.
            EmitMoveComplete(isNewOrderManagement, data, item, sourceLocation, destinationLocation, user, device,
                legacyHostTrigger, newHostTrigger);
        }

        return Result.Success;
    }

    /// <summary>
    /// Moves stock from several source locations to one destination in a
    /// single operation. One host message goes out per destination inventory
    /// the move produced, unless host triggers are suppressed.
    /// </summary>
    public async Task<ErrorOr<Success>> CommitInventoryBulkMoveAsync(CommitInventoryBulkMoveRequest data,
        Action<MoveComplete> legacyHostTrigger, Action<InventoryMoveComplete> newHostTrigger)
    {
        // Unlike the single move, this path makes no MultipleItems or mixed-lot check before
        // moving stock.
        var isNewOrderManagement = await IsNewOrderManagementAsync().ConfigureAwait(false);

        var sourceLocation = await _db.Locations.AsNoTracking()
            .Include(l => l.Area)
            .Include(l => l.Zone)
            .Include(l => l.Facility)
            .FirstOrDefaultAsync(l => l.Id == data.SourceLocationId).ConfigureAwait(false);
        // SourceLocationId must exist even when the actual sources come from LocationIds or Items.
        // Its location is reported as the From side of every host message.
        if (sourceLocation == null)
            return Error.NotFound("General.NotFound", "Could not find source location.");

        var destinationLocation = await _db.Locations.AsNoTracking().Include(l => l.Inventories)
            .Include(l => l.Area)
            .Include(l => l.Zone)
            .Include(l => l.Facility)
            .FirstOrDefaultAsync(l => l.Id == data.DestinationLocationId).ConfigureAwait(false);
        if (destinationLocation == null)
            return Error.NotFound("General.NotFound", "Could not find destination location.");

        // Every source the move takes from (LocationIds, else Items) is checked against the zone
        // restriction along with SourceLocationId and the destination.
        var restricted = await EnsureLocationsAllowedAsync(data.UserId, data.OperatorName,
            InventoryOperationType.BulkMove, isNewOrderManagement,
            [sourceLocation.Id, destinationLocation.Id,
                ..data.LocationIds ?? data.Items?.Select(i => i.SourceLocationId) ?? []]).ConfigureAwait(false);
        // The list may repeat ids, for example [4, 9, 4, 5] when SourceLocationId 4 also appears
        // in LocationIds. Repeats are harmless because the zone check looks up each id separately.
        if (restricted.IsError) return restricted;

        // A missing name stops the bulk move before stock changes. The name actually stamped comes
        // from OperatorName or the device's last user.
        var userNameResult = await ResolveOperatorNameAsync(data.UserId, data.OperatorName)
            .ConfigureAwait(false);
        if (userNameResult.IsError) return userNameResult.Errors;

        var item = await _db.ItemMasters.AsNoTracking()
            .Include(i => i.Client)
            .FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);

        var device =
            await _db.Devices.AsNoTracking().FirstOrDefaultAsync(d => d.Id == data.DeviceId).ConfigureAwait(false);
        var user = await _db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == data.UserId).ConfigureAwait(false);

        // LocationIds pair with QuantityPerLocation by index; for example [4, 5] with [3, 7] gives
        // (4, 3) and (5, 7). Without quantities, each gets 0. Items are used only when LocationIds
        // is null, and an empty array is used when both are null.
        var moveResult = await _newInventoryService.BulkMoveInventoryAsync(new BulkMoveInventory
        {
            DestLocId = data.DestinationLocationId,
            NewlyTrackedLot = data.NewlyTrackedLot,
            LotNumber = data.LotNumber,
            LotExpirationDateTime = data.LotExpirationDateTime,
            UserId = data.UserId,
            UpdatedBy = data.OperatorName ?? device?.LastUserName ?? string.Empty,
            Items = data.LocationIds?.Select((t, i) => new BulkMoveInventoryItem
                {
                    SrcLocId = t,
                    Quantity = (data.QuantityPerLocation?.Length ?? 0) > 0 ? data.QuantityPerLocation![i] : 0,
                }).ToArray()
                ?? data.Items?.Select(i => new BulkMoveInventoryItem
                {
                    SrcLocId = i.SourceLocationId,
                    Quantity = i.Quantity,
                }).ToArray()
                ?? [],
        }).ConfigureAwait(false);
        if (moveResult.IsError) return moveResult.Errors;

        // Each move result names the destination inventory it added to. Several results can share
        // one id, which QuantityForDestination later adds up.
        var affectedInvIds = moveResult.Value.Select(m => m.DestInventoryId).ToArray();
        List<Inventory> destinationInventory;
        try
        {
            // Reloads those inventories with the location, item, client and lot data that the
            // histories and messages read.
            destinationInventory = await _db.Inventories.AsNoTracking()
                .Include(i => i.Location).ThenInclude(l => l.Area)
                .Include(i => i.Location).ThenInclude(l => l.Zone)
                .Include(i => i.Location).ThenInclude(l => l.Facility)
                .Include(i => i.ItemMaster).ThenInclude(i => i.Client)
                .Include(i => i.Lot)
                .Where(i => affectedInvIds.Contains(i.Id))
                .ToListAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The stock has already moved when this fails, so the caller gets an Unexpected error
            // describing only the reload.
            return Error.Unexpected(description: ex.Message);
        }

        // When no destination row is found, the call ends successfully without history or host
        // messages.
        if (!destinationInventory.Any()) return Result.Success;

        var userName = data.OperatorName ?? device?.LastUserName ?? string.Empty;

        // Receives both the suppression flag and the raw move results along with the reloaded
        // inventories. It runs before any host message is built.
        await StampBulkMoveHistoriesAsync(
            data.SuppressHostTriggers, destinationInventory, moveResult.Value, sourceLocation, destinationLocation,
            item, user, device, userName, isNewOrderManagement, data.ReasonCode, data.Notes).ConfigureAwait(false);

        // Messages are built per reloaded destination inventory with summed quantities. For
        // example, results (inv 20, 3), (inv 20, 7), (inv 21, 5) give two messages: 20 with 10 and
        // 21 with 5. Both formats are built, but only one is sent.
        if (!data.SuppressHostTriggers)
        {
            // The host receives a move message per destination inventory.
            var legacyTriggers = destinationInventory.Select(inventory =>
                BuildLegacyBulkMoveTrigger(data, inventory, sourceLocation, QuantityForDestination(inventory,
                    moveResult.Value), user, device)).ToList();
            // Every message uses SourceLocationId's location as the source position, even when
            // stock came from several sources.
            var newTriggers = destinationInventory.Select(inventory =>
                    BuildBulkMoveTrigger(data, inventory, sourceLocation, QuantityForDestination(inventory,
                        moveResult.Value)))
                .ToList();

            // The mode read at the start picks which list is sent.
            EmitBulkMoveComplete(isNewOrderManagement, legacyTriggers, newTriggers, legacyHostTrigger, newHostTrigger);
        }

        return Result.Success;
    }

    /// <summary>
    /// History note on whether host triggers went out. Only set when an
    /// operator is named.
    /// </summary>
    private static string? DescribeHostTriggerChoice(string? operatorName, bool suppressHostTriggers)
    {
        // Without a named operator, Attributes stays null whatever the suppression flag is. For
        // example, ("", true) gives null, and ("Sam", true) gives the suppressed note.
        if (string.IsNullOrWhiteSpace(operatorName)) return null;

        return suppressHostTriggers ? HostTriggersSuppressedNote : HostTriggersSentNote;
    }

    // -------------------------------------------------------------------
    // RESTRICTION HELPERS
    // -------------------------------------------------------------------

    /// <summary>
    /// Resolves the operator's name: the supplied value when present,
    /// otherwise looked up from the user record. The new inventory stack
    /// needs a name to stamp.
    /// </summary>
    private async Task<ErrorOr<string>> ResolveOperatorNameAsync(int? userId, string? operatorName)
    {
        // A supplied non-blank name wins and no database read happens.
        if (!string.IsNullOrWhiteSpace(operatorName)) return operatorName!;

        // A null userId matches no user, so it falls through to the validation error below.
        var user = await _db.Users.AsNoTracking()
            .Where(u => u.Id == userId)
            .Select(u => u.UserName)
            .FirstOrDefaultAsync().ConfigureAwait(false);

        // A user record with a blank user name is refused just like a missing user.
        if (string.IsNullOrWhiteSpace(user))
            return Error.Validation("General.Validation",
                "User associated with the operation can't be blank.");

        return user!;
    }

    /// <summary>
    /// Translates the operator's group settings for the operation into an
    /// InventoryRestriction. A user with no group is an error. A group that
    /// does not restrict the operation by zone, or a user assigned to no
    /// zones, is unrestricted.
    /// </summary>
    private async Task<ErrorOr<InventoryRestriction>> ResolveZoneRestrictionAsync(int? userId,
        InventoryOperationType operation)
    {
        // No operation, no zone to restrict by.
        if (operation == InventoryOperationType.Unknown) return InventoryRestriction.None;

        // A missing user also yields a null group, so both cases give the same validation error.
        var userGroup = await _db.Users.AsNoTracking()
            .Where(u => u.Id == userId)
            .Select(u => u.UserGroup)
            .FirstOrDefaultAsync().ConfigureAwait(false);

        if (userGroup == null)
            return Error.Validation("General.Validation", "User not assigned to a user group.");

        // The group's flag for this specific operation decides. For example, a group that
        // zone-restricts Pull but not Move leaves moves unrestricted.
        if (!IsOperationZoneRestricted(userGroup, operation)) return InventoryRestriction.None;

        var zoneIds = await _db.UserZones.AsNoTracking()
            .Where(u => u.UserId == userId)
            .Select(u => u.ZoneId)
            .ToArrayAsync().ConfigureAwait(false);

        // A user with no zone assignments is unrestricted, the opposite of the area path, where an
        // empty list is an error.
        if (zoneIds.Length == 0) return InventoryRestriction.None;

        return new InventoryRestriction(RestrictionDimension.Zone, zoneIds);
    }

    /// <summary>
    /// Shared by the put and move mixed-lot checks so both report the same text.
    /// </summary>
    private const string MixedLotsNotAllowedMessage =
        "Multiple lots not supported at location.";

    /// <summary>
    /// Whether the location already holds the item on a lot other than the
    /// incoming one.
    /// </summary>
    private async Task<bool> LocationHasDifferentLotAsync(int locationId, int itemId, string incomingLot)
    {
        // Lot numbers are compared in the database, so whether L1 and l1 count as different
        // follows its collation. Rows without a lot are skipped by the LotId check.
        return await _db.Inventories.AsNoTracking()
            .AnyAsync(i => i.LocationId == locationId && i.ItemMasterId == itemId &&
                           i.LotId != null &&
                           i.Lot.LotNumber != incomingLot).ConfigureAwait(false);
    }

    /// <summary>
    /// Refuses an operation when any location it touches lies outside the
    /// operator's zone restriction. Only applies under new order management.
    /// </summary>
    private async Task<ErrorOr<Success>> EnsureLocationsAllowedAsync(int? userId,
        string? operatorName, InventoryOperationType operation, bool isNewOrderManagement, int[] locationIds)
    {
        // Legacy mode never restricts commits, even for users with area assignments.
        if (!isNewOrderManagement) return Result.Success;

        var resolved = await ResolveZoneRestrictionAsync(userId, operation).ConfigureAwait(false);
        // A user with no group cannot commit in new mode, even to locations with no zone.
        if (resolved.IsError) return resolved.Errors;

        var restriction = resolved.Value;
        // Covers both no-restriction cases: groups that do not zone-restrict the operation and
        // users with no zones.
        if (restriction.Dimension != RestrictionDimension.Zone) return Result.Success;

        // Loads the zone of each requested location in one query. Repeated ids become a single
        // dictionary key.
        var zoneByLocationId = await _db.Locations.AsNoTracking()
            .Where(l => locationIds.Contains(l.Id))
            .Select(l => new { l.Id, l.ZoneId })
            .ToDictionaryAsync(l => l.Id, l => l.ZoneId).ConfigureAwait(false);

        // Ids not found in the database are skipped, but a found location with no zone counts as
        // outside. Example: allowed zones [2, 3], location 4 in zone 2 and location 9 with no zone
        // flags 9 and the operation is refused.
        var outsideArea = locationIds.Where(id => zoneByLocationId.TryGetValue(id, out var zoneId) &&
                                                  (zoneId == null || !restriction.AllowedIds.Contains(zoneId.Value)))
            .ToArray();

        if (outsideArea.Length == 0) return Result.Success;

        // The message names the operator, or uses a generic subject, and does not list which
        // locations failed.
        var staffName = string.IsNullOrWhiteSpace(operatorName) ? "The operator" : operatorName!;
        return Error.Conflict("General.Conflict",
            $"{staffName} is not a member of these zones. Location operations from this device are not available.");
    }

    /// <summary>
    /// Returns an empty array for a null userId or a user with no areas; callers treat empty as an
    /// error.
    /// </summary>
    private async Task<int[]> GetUserAreaIdsAsync(int? userId)
    {
        return await _db.UserAreas.AsNoTracking()
            .Where(u => u.UserId == userId)
            .Select(u => u.AreaId)
            .ToArrayAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Reads the group's per-operation restrict-by-zone flag.
    /// </summary>
    private static bool IsOperationZoneRestricted(UserGroup userGroup, InventoryOperationType operation)
    {
        // Unknown and any other operation map to false, meaning no zone restriction.
        return operation switch
        {
            InventoryOperationType.Pull => userGroup.InventoryPullSettings.RestrictPullByZone,
            InventoryOperationType.Put => userGroup.InventoryPutSettings.RestrictPutByZone,
            InventoryOperationType.Move => userGroup.InventoryMoveSettings.RestrictMoveByZone,
            InventoryOperationType.BulkMove => userGroup.InventoryBulkMoveSettings.RestrictBulkMoveByZone,
            _ => false
        };
    }

    /// <summary>
    /// Human-readable operation name for restriction error messages.
    /// </summary>
    private static string OperationName(InventoryOperationType operation)
    {
        // Bulk Move is spelled with a space. Unmapped operations read as the generic word.
        return operation switch
        {
            InventoryOperationType.Pull => "Pull",
            InventoryOperationType.Put => "Put",
            InventoryOperationType.Move => "Move",
            InventoryOperationType.BulkMove => "Bulk Move",
            _ => "Inventory"
        };
    }

    /// <summary>
    /// Judges one location against the resolved restriction. With no
    /// restriction every location is allowed.
    /// </summary>
    private static bool LocationIsAllowed(Location? location, InventoryRestriction restriction)
    {
        // Under Area or Zone, a null location or one without that foreign key is refused. Example:
        // zone restriction [2] allows a location in zone 2 but refuses one with no zone. Under
        // None everything passes.
        return restriction.Dimension switch
        {
            RestrictionDimension.Area => location != null && location.AreaId.HasValue &&
                                         restriction.AllowedIds.Contains(location.AreaId.Value),
            RestrictionDimension.Zone => location != null && location.ZoneId.HasValue &&
                                         restriction.AllowedIds.Contains(location.ZoneId.Value),
            _ => true
        };
    }

    /// <summary>
    /// Uses the location's and zone's Uid values as ids, but FacilityId is the location's own
    /// foreign key. The zone and facility fields are null when those navigations were not loaded or
    /// are unassigned.
    /// </summary>
    private static InventoryPosition ToInventoryPosition(Location location)
    {
        return new InventoryPosition
        {
            LocationName = location.Name,
            LocationId = location.Uid,
            ZoneName = location.Zone?.Name,
            ZoneId = location.Zone?.Uid,
            FacilityName = location.Facility?.Name,
            FacilityId = location.FacilityId,
        };
    }

    /// <summary>
    /// Emits the host message for a single Put, in the format of the mode
    /// the action ran in.
    /// </summary>
    private static void EmitPutComplete(bool isNewOrderManagement, CommitInventoryPutRequest data,
        Inventory inventory, User? user, Device? device, Action<PutComplete> legacyHostTrigger,
        Action<InventoryPutComplete> newHostTrigger)
    {
        // Exactly one delegate is invoked per call. The early return keeps the legacy message from
        // also going out.
        if (isNewOrderManagement)
        {
            // The item and location are read through non-null navigations, which the reload in
            // CommitInventoryPutAsync includes.
            newHostTrigger(new InventoryPutComplete
            {
                ItemNumber = inventory.ItemMaster.ItemNumber,
                ItemId = inventory.ItemMaster.Uid,
                Quantity = data.Quantity,
                LotNumber = inventory.Lot?.LotNumber,
                LocationName = inventory.Location.Name,
                LocationId = inventory.Location.Uid,
                ZoneName = inventory.Location.Zone?.Name,
                ZoneId = inventory.Location.Zone?.Uid,
                FacilityName = inventory.Location.Facility?.Name,
                FacilityId = inventory.Location.FacilityId,
                ReasonCode = data.ReasonCode
            });
            return;
        }

        // Legacy text fields turn nulls into empty strings. User prefers the operator name, then
        // the user record's name.
        legacyHostTrigger(new PutComplete
        {
            ItemNumber = inventory.ItemMaster.ItemNumber,
            ItemDescription = inventory.ItemMaster.ItemDescription ?? string.Empty,
            Quantity = data.Quantity,
            Location = inventory.Location.Name,
            DisplayLocation = inventory.Location.DisplayName,
            User = data.OperatorName ?? user?.UserName ?? string.Empty,
            UserExternalId = user?.ExternalId ?? string.Empty,
            Device = device?.Name ?? string.Empty,
            ItemCustomField1 = inventory.ItemMaster.CustomField1 ?? string.Empty,
            ItemCustomField2 = inventory.ItemMaster.CustomField2 ?? string.Empty,
            ItemCustomField3 = inventory.ItemMaster.CustomField3 ?? string.Empty,
            ItemCustomField4 = inventory.ItemMaster.CustomField4 ?? string.Empty,
            Area = inventory.Location.Area?.Name ?? string.Empty,
            ItemExternalId = inventory.ItemMaster.ExternalId ?? string.Empty,
            LocationType = inventory.Location.LocType,
            ReasonCode = data.ReasonCode ?? string.Empty,
            Notes = data.Notes ?? string.Empty,
            Lot = inventory.Lot?.LotNumber ?? string.Empty,
            LocationPickZone = inventory.Location.Zone?.Name ?? string.Empty,
            ClientCode = inventory.ItemMaster.Client?.Prefix ?? string.Empty,
        });
    }

    /// <summary>
    /// Emits the host message for a single Pull, in the format of the mode
    /// the action ran in.
    /// </summary>
    private static void EmitPullComplete(bool isNewOrderManagement, CommitInventoryPullRequest data,
        ItemMaster? item, Location? location, User? user, Device? device, Action<PullComplete> legacyHostTrigger,
        Action<InventoryPullComplete> newHostTrigger)
    {
        if (isNewOrderManagement)
        {
            // A missing item gives an empty number and Guid.Empty, while a missing location leaves
            // the location and zone fields null.
            newHostTrigger(new InventoryPullComplete
            {
                ItemNumber = item?.ItemNumber ?? string.Empty,
                ItemId = item?.Uid ?? Guid.Empty,
                Quantity = data.Quantity,
                LotNumber = data.LotNumber,
                LocationName = location?.Name,
                LocationId = location?.Uid,
                ZoneName = location?.Zone?.Name,
                ZoneId = location?.Zone?.Uid,
                FacilityName = location?.Facility?.Name,
                FacilityId = location?.FacilityId,
                ReasonCode = data.ReasonCode
            });
            return;
        }

        // With no location, LocationType falls back to Pick and the text fields are empty.
        legacyHostTrigger(new PullComplete
        {
            ItemNumber = item?.ItemNumber ?? string.Empty,
            ItemDescription = item?.ItemDescription ?? string.Empty,
            Quantity = data.Quantity,
            Location = location?.Name ?? string.Empty,
            DisplayLocation = location?.DisplayName ?? string.Empty,
            User = data.OperatorName ?? user?.UserName ?? string.Empty,
            UserExternalId = user?.ExternalId ?? string.Empty,
            Device = device?.Name ?? string.Empty,
            ItemCustomField1 = item?.CustomField1 ?? string.Empty,
            ItemCustomField2 = item?.CustomField2 ?? string.Empty,
            ItemCustomField3 = item?.CustomField3 ?? string.Empty,
            ItemCustomField4 = item?.CustomField4 ?? string.Empty,
            Area = location?.Area?.Name ?? string.Empty,
            ItemExternalId = item?.ExternalId ?? string.Empty,
            LocationType = location?.LocType ?? LocationType.Pick,
            ReasonCode = data.ReasonCode ?? string.Empty,
            Notes = data.Notes ?? string.Empty,
            ClientCode = item?.Client?.Prefix ?? string.Empty
        });
    }

    /// <summary>
    /// Emits the host message for one Move, in the format of the mode the
    /// action ran in. A move is reported to the host as a single message.
    /// </summary>
    private static void EmitMoveComplete(bool isNewOrderManagement, CommitInventoryMoveRequest data,
        ItemMaster? item, Location sourceLocation, Location destinationLocation, User? user, Device? device,
        Action<MoveComplete> legacyHostTrigger, Action<InventoryMoveComplete> newHostTrigger)
    {
        if (isNewOrderManagement)
        {
            // Both positions come from the fully loaded locations, so zone and facility names are
            // present when assigned.
            newHostTrigger(new InventoryMoveComplete
            {
                ItemNumber = item?.ItemNumber ?? string.Empty,
                ItemId = item?.Uid ?? Guid.Empty,
                Quantity = data.Quantity,
                LotNumber = data.LotNumber,
                Source = ToInventoryPosition(sourceLocation),
                Destination = ToInventoryPosition(destinationLocation),
                ReasonCode = data.ReasonCode
            });
            return;
        }

        // Lot comes from the request, not from a reloaded inventory as in the bulk-move message.
        legacyHostTrigger(new MoveComplete
        {
            ItemNumber = item?.ItemNumber ?? string.Empty,
            ItemDescription = item?.ItemDescription ?? string.Empty,
            Quantity = data.Quantity,
            FromLocation = sourceLocation.Name ?? string.Empty,
            ToLocation = destinationLocation.Name ?? string.Empty,
            FromArea = sourceLocation.Area?.Name ?? string.Empty,
            ToArea = destinationLocation.Area?.Name ?? string.Empty,
            User = data.OperatorName ?? user?.UserName ?? string.Empty,
            UserExternalId = user?.ExternalId ?? string.Empty,
            Device = device?.Name ?? string.Empty,
            ClientCode = item?.Client?.Prefix ?? string.Empty,
            ItemCustomField1 = item?.CustomField1 ?? string.Empty,
            ItemCustomField2 = item?.CustomField2 ?? string.Empty,
            ItemCustomField3 = item?.CustomField3 ?? string.Empty,
            ItemCustomField4 = item?.CustomField4 ?? string.Empty,
            ItemExternalId = item?.ExternalId ?? string.Empty,
            FromLocationType = sourceLocation.LocType,
            ToLocationType = destinationLocation.LocType,
            ReasonCode = data.ReasonCode ?? string.Empty,
            Notes = data.Notes ?? string.Empty,
            Lot = data.LotNumber ?? string.Empty
        });
    }

    /// <summary>
    /// Emits the host messages for a bulk move, one per destination
    /// inventory, in the format of the mode the action ran in.
    /// </summary>
    private static void EmitBulkMoveComplete(bool isNewOrderManagement,
        IEnumerable<MoveComplete> legacyTriggers, IEnumerable<InventoryMoveComplete> newTriggers,
        Action<MoveComplete> legacyHostTrigger, Action<InventoryMoveComplete> newHostTrigger)
    {
        // The lists arrive already built, so each message is sent once in destination-inventory
        // order.
        if (isNewOrderManagement)
        {
            foreach (var trigger in newTriggers) newHostTrigger(trigger);
            return;
        }

        // Reached only in legacy mode; the new-format list is discarded.
        foreach (var trigger in legacyTriggers) legacyHostTrigger(trigger);
    }

    /// <summary>
    /// From fields come from the request's single source location, To fields from the destination
    /// inventory's location. Quantity is the summed amount the caller passes in.
    /// </summary>
    private static MoveComplete BuildLegacyBulkMoveTrigger(CommitInventoryBulkMoveRequest data,
        Inventory inventory,
        Location sourceLocation, int quantity, User? user, Device? device)
    {
        // The lot comes from the destination inventory, whose Lot navigation the reload includes.
        return new MoveComplete
        {
            ItemNumber = inventory.ItemMaster.ItemNumber,
            ItemDescription = inventory.ItemMaster.ItemDescription ?? string.Empty,
            Quantity = quantity,
            FromLocation = sourceLocation.Name ?? string.Empty,
            ToLocation = inventory.Location.Name,
            FromArea = sourceLocation.Area?.Name ?? string.Empty,
            ToArea = inventory.Location.Area?.Name ?? string.Empty,
            User = data.OperatorName ?? user?.UserName ?? string.Empty,
            UserExternalId = user?.ExternalId ?? string.Empty,
            Device = device?.Name ?? string.Empty,
            ClientCode = inventory.ItemMaster.Client?.Prefix ?? string.Empty,
            ItemCustomField1 = inventory.ItemMaster.CustomField1 ?? string.Empty,
            ItemCustomField2 = inventory.ItemMaster.CustomField2 ?? string.Empty,
            ItemCustomField3 = inventory.ItemMaster.CustomField3 ?? string.Empty,
            ItemCustomField4 = inventory.ItemMaster.CustomField4 ?? string.Empty,
            ItemExternalId = inventory.ItemMaster.ExternalId ?? string.Empty,
            FromLocationType = sourceLocation.LocType,
            ToLocationType = inventory.Location.LocType,
            ReasonCode = data.ReasonCode ?? string.Empty,
            Notes = data.Notes ?? string.Empty,
            Lot = inventory.Lot?.LotNumber ?? string.Empty
        };
    }

    /// <summary>
    /// Matches an inventory ID to the quantity the move brought into it.
    /// Defaults to 0 when there is no match.
    /// </summary>
    private static int QuantityForDestination(Inventory inventory, IReadOnlyList<InvMoveComplete> moveResults)
    {
        // A null result list or an inventory that has no matching entry gives 0. When several
        // results share an inventory, their quantities are added up.
        return moveResults?.Where(mr => mr.DestInventoryId == inventory.Id).Sum(mr => mr.MovedQty) ?? 0;
    }

    /// <summary>
    /// Builds the trigger message for Bulk Move.
    /// </summary>
    private static InventoryMoveComplete BuildBulkMoveTrigger(CommitInventoryBulkMoveRequest data,
        Inventory inventory, Location sourceLocation,
        int quantity)
    {
        // Quantity is the total moved into this inventory. Source is the single SourceLocationId
        // location even when several sources fed this destination.
        return new InventoryMoveComplete
        {
            ItemNumber = inventory.ItemMaster.ItemNumber,
            ItemId = inventory.ItemMaster.Uid,
            Quantity = quantity,
            LotNumber = inventory.Lot?.LotNumber,
            Source = ToInventoryPosition(sourceLocation),
            Destination = ToInventoryPosition(inventory.Location),
            ReasonCode = data.ReasonCode
        };
    }
}
