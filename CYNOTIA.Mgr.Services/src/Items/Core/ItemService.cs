/*
 * Merges, bulk-edits, deletes and assigns locations for item master records through the shared EF
 * Core context `_db`. A merge resolves both items to ids, loads the source with its related
 * collections, then copies fields, kit items, dedicated locations and alias links onto the
 * destination. It then repoints inventory, order and PO rows, deletes the source and can record
 * the source number as a new alias. The single-property setters run one `ExecuteUpdateAsync`
 * statement per call. The methods that change dedicated-location collections or order lines
 * instead load tracked entities and call `SaveChangesAsync`.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Cmn.Services.Merging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.ItemAliases;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using ErrorOr;
using System.Linq.Expressions;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Items.Core.Models;
using CYNOTIA.Mgr.Services.Clients;

namespace CYNOTIA.Mgr.Services.Items.Core;

public partial class ItemService(
    ManagerContext db,
    IAppSettingsService appSettingsService,
    ILocationService locationService,
    IItemAliasService itemAliasService,
    IClientService clientService
) : ItemServiceBase(db, appSettingsService, locationService, itemAliasService, clientService), IItemService
{
    private const int _chunkSize = 2000;
    /// <summary>
    /// The lookup compares against the item number returned by `FinalizeItemNumberAsync` rather
    /// than the raw input, so any error from that call is returned before a query runs.
    /// </summary>
    public async Task<ErrorOr<bool>> ItemExistsAsync(string itemNumber, string client)
    {
        var finalizeResult = await FinalizeItemNumberAsync(itemNumber, new NameOrIdData(client)).ConfigureAwait(false);

        if (finalizeResult.IsError)
        {
            return finalizeResult.Errors;
        }

        return await _db.ItemMasters.AnyAsync(i => i.ItemNumber == finalizeResult.Value).ConfigureAwait(false);
    }

    /// <summary>
    /// Converts number-plus-client identifiers into ids and delegates to the id-based overload. If
    /// the source fails to resolve, its errors are returned and the destination is never looked up.
    /// </summary>
    public async Task<ErrorOr<Success>> MergeItemsAsync(MergeItemsWithNames data, string updatedBy)
    {
        var sourceResult = await ResolveItemAsync(data.SourceItemNumber, new NameOrIdData(data.SourceClient)).ConfigureAwait(false);

        if (sourceResult.IsError)
        {
            return sourceResult.Errors;
        }

        var destinationResult = await ResolveItemAsync(data.DestinationItemNumber, new NameOrIdData(data.DestinationClient)).ConfigureAwait(false);
        
        if (destinationResult.IsError)
        {
            return destinationResult.Errors;
        }

        var dataToPass = new MergeItemsWithIds
        {
            SourceId = sourceResult.Value.Id, 
            DestinationId = destinationResult.Value.Id, 
            KeepBundleItems = data.KeepBundleItems, 
            KeepDedicatedLocs = data.KeepDedicatedLocs,
            KeepAliases = data.KeepAliases, 
            GenerateAliasFromSource = data.GenerateAliasFromSource, 
            OverwriteFields = data.OverwriteFields
        };

        return await MergeItemsAsync(dataToPass, updatedBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> MergeItemsAsync(MergeItemsWithIds data, string updatedBy)
    {
        // Rejects merging an item into itself before anything is loaded, so no step below ever
        // runs with source and destination on the same row.
        if (data.SourceId == data.DestinationId)
        {
            return Error.Validation("General.Validation", "Source item and destination item must be different.");
        }

        // The included collections matter later: `ReassignReferencesAsync` and
        // `ProcessAliasLinksForMergeAsync` test these navigations with `Any()` to decide whether
        // to query and update at all.
        var srcItem = await _db.ItemMasters
            .Include(im => im.Inventories)
            .Include(im => im.OrderDetails)
            .Include(im => im.PoDetails)
            .Include(im => im.ItemAliases)
            .Include(im => im.ItemMetadataList)
            .Include(im => im.DedicatedLocations)
            .Include(im => im.HomeLocation)
            .Where(im => im.Id == data.SourceId)
            .FirstOrDefaultAsync().ConfigureAwait(false);

        if (srcItem is null)
        {
            return Error.NotFound("General.NotFound", "Could not find source item.");
        }

        // Only `DedicatedLocations` is included for the destination, because it is the only
        // destination collection that later steps compare against.
        var dstItem = await _db.ItemMasters
            .Include(im => im.DedicatedLocations)
            .Where(im => im.Id == data.DestinationId)
            .FirstOrDefaultAsync().ConfigureAwait(false);

        if (dstItem is null)
        {
            return Error.NotFound("General.NotFound", "Could not find destination item.");
        }

        // Field overwrites run first so that a `MergeApplier` error aborts the merge before any of
        // the later steps save changes.
        var phase1 = ApplyMergeFieldOverwrites(srcItem, dstItem, data);

        if (phase1.IsError)
        {
            return phase1.Errors;
        }

        await ProcessKitItemsForMergeAsync(srcItem, dstItem, data).ConfigureAwait(false);

        await ProcessDedicatedLocationsForMergeAsync(srcItem, dstItem, data).ConfigureAwait(false);

        await ProcessAliasLinksForMergeAsync(srcItem, dstItem, data).ConfigureAwait(false);

        // References are repointed before `DeleteAsync` runs, so the inventory, order and PO rows
        // already belong to the destination when the source is deleted.
        await ReassignReferencesAsync(srcItem, dstItem).ConfigureAwait(false);

        await DeleteAsync(srcItem.Id, updatedBy).ConfigureAwait(false);

        if (data.GenerateAliasFromSource)
        {
            // The alias is created after the delete, using the source number and description still
            // held in the loaded `srcItem`. It is linked to the destination with quantity 1.
            await _itemAliasService.CreateAndLinkToItemAsync(srcItem.ItemNumber, dstItem.Id, 1, srcItem.ItemDescription).ConfigureAwait(false);
        }

        return Result.Success;
    }

    private static ErrorOr<Success> ApplyMergeFieldOverwrites(ItemMaster srcItem, ItemMaster dstItem, MergeItemsWithIds data)
    {
        // An empty `OverwriteFields` list skips `MergeApplier` entirely and counts as success.
        // Otherwise, any errors it returns are passed back unchanged.
        if (data.OverwriteFields.Any())
        {
            var mergeResult = MergeApplier.Apply(srcItem, dstItem, data.OverwriteFields);
            if (mergeResult.IsError)
            {
                return mergeResult.Errors;
            }
        }

        return Result.Success;
    }

    private async Task ProcessKitItemsForMergeAsync(ItemMaster srcItem, ItemMaster dstItem, MergeItemsWithIds data)
    {
        // Kit rows are queried directly by `ItemMasterId` rather than through a navigation on the
        // source. When there are none, nothing is saved.
        var kitItems = await _db.KitItems
            .Where(k => k.ItemMasterId == srcItem.Id)
            .ToListAsync().ConfigureAwait(false);

        if (kitItems.Any())
        {
            // With `KeepBundleItems`, each kit row is re-parented to the destination. Without it,
            // the rows are deleted, so the bundle does not survive the merge.
            if (data.KeepBundleItems)
            {
                foreach (var kitItem in kitItems)
                {
                    if (kitItem.ItemMasterId == srcItem.Id)
                    {
                        kitItem.ItemMasterId = dstItem.Id;
                    }
                }
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            else
            {
                _db.KitItems.RemoveRange(kitItems);
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
        }
    }

    private async Task ProcessDedicatedLocationsForMergeAsync(ItemMaster srcItem, ItemMaster dstItem, MergeItemsWithIds data)
    {
        // When `KeepDedicatedLocs` is false, the source's location links are left as they are
        // here.
        if (data.KeepDedicatedLocs && srcItem.DedicatedLocations.Any())
        {
            foreach (var loc in srcItem.DedicatedLocations)
            {
                // Both items were loaded by the same tracking context, so EF Core's identity
                // resolution hands back one `Location` instance per key. That makes this
                // `Contains` check a real duplicate test.
                if (!dstItem.DedicatedLocations.Contains(loc))
                {
                    dstItem.DedicatedLocations.Add(loc);
                }
            }
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }
    }

    private async Task ProcessAliasLinksForMergeAsync(ItemMaster srcItem, ItemMaster dstItem, MergeItemsWithIds data)
    {
        if (data.KeepAliases && srcItem.ItemAliases.Any())
        {
            var itemAliasIds = srcItem.ItemAliases.Select(ia => ia.Id).ToList();
            // Aliases are reloaded without tracking but with their `ItemMasters`, so the code can
            // see which items each alias is already linked to. The actual linking is left to
            // `_itemAliasService`.
            var itemAliases = await _db.ItemAliases
                .AsNoTracking()
                .Include(ia => ia.ItemMasters)
                .Where(ia => itemAliasIds.Contains(ia.Id))
                .ToListAsync().ConfigureAwait(false);

            // The source's metadata rows supply the per-alias quantity and description. When there
            // are no ids, the query is skipped and the list stays empty.
            var itemMetadataIds = srcItem.ItemMetadataList.Select(ia => ia.Id).ToList();
            var itemMetadataList = new List<ItemMetadata>();

            if (itemMetadataIds.Any())
            {
                itemMetadataList = await _db.ItemMetadata
                    .AsNoTracking()
                    .Where(imd => itemMetadataIds.Contains(imd.Id))
                    .ToListAsync().ConfigureAwait(false);
            }

            // Only the destination id is passed, so each call links one alias to the destination
            // and nothing else.
            var itemIds = new List<int> { dstItem.Id };
            foreach (var alias in itemAliases)
            {
                // An alias already linked to the destination is skipped, which avoids creating a
                // second link.
                if (alias.ItemMasters.Any(im => im.Id == srcItem.Id) &&
                   !alias.ItemMasters.Any(im => im.Id == dstItem.Id))
                {
                    // Example: alias 7 with a metadata row of quantity 6 and description "Case" is
                    // linked with 6 and "Case". An alias with no metadata row gets quantity 1 and
                    // a null description.
                    var im = itemMetadataList.Where(im => im.ItemAliasId == alias.Id)
                                             .FirstOrDefault();
                    var qty = im is null ? 1 : im.Quantity;
                    var description = im?.Description;
                    await _itemAliasService.LinkAliasToItemsAsync(alias.Id, itemIds, qty, description).ConfigureAwait(false);
                }
            }
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }
    }

    private async Task ReassignReferencesAsync(ItemMaster srcItem, ItemMaster dstItem)
    {
        // Each check uses the collection included when the source was loaded. The rows are then
        // queried again by foreign key and saved group by group, with one `SaveChangesAsync` per
        // non-empty group.
        if (srcItem.Inventories.Any())
        {
            var invs = await _db.Inventories.Where(inv => inv.ItemMasterId == srcItem.Id).ToListAsync().ConfigureAwait(false);
            foreach (var inv in invs)
            {
                inv.ItemMasterId = dstItem.Id;
            }
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        if (srcItem.OrderDetails.Any())
        {
            var ods = await _db.OrderDetails.Where(od => od.ItemMasterId == srcItem.Id).ToListAsync().ConfigureAwait(false);
            foreach (var od in ods)
            {
                od.ItemMasterId = dstItem.Id;
            }
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        if (srcItem.PoDetails.Any())
        {
            var pods = await _db.PoDetails.Where(pod => pod.ItemMasterId == srcItem.Id).ToListAsync().ConfigureAwait(false);
            foreach (var pod in pods)
            {
                pod.ItemMasterId = dstItem.Id;
            }
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }
    }

    public async Task<ErrorOr<Success>> SetReplenishEnabledAsync(IReadOnlyList<int> itemIds, bool enabled)
    {
        // An empty id list is rejected. Ids that match no row are ignored without error, so a call
        // with only unknown ids still returns success.
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        // `ExecuteUpdateAsync` sends one SQL UPDATE straight to the database. It does not go
        // through the change tracker, so entities already loaded in `_db` keep their old value,
        // and `UpdatedDateTime` is not touched.
        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.EnableRestock, enabled)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetReorderPointAsync(IReadOnlyList<int> itemIds, int? reorderPoint)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        // A null `reorderPoint` is written as-is, which clears the column for every matched item.
        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.ReorderPoint, reorderPoint)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetRequireLotAsync(IReadOnlyList<int> itemIds, bool isRequired)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.RequireLotNumber, isRequired)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetRequireSerialAsync(IReadOnlyList<int> itemIds, bool isRequired)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.RequireSerialNumber, isRequired)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetActiveAsync(IReadOnlyList<int> itemIds, bool active)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.IsActive, active)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetCaseQuantityAsync(IReadOnlyList<int> itemIds, int? caseQuantity)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.CaseQuantity, caseQuantity)).ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// The zone id is not checked for existence, and null clears the zone on all matched items.
    /// </summary>
    public async Task<ErrorOr<Success>> SetPutawayZoneAsync(IReadOnlyList<int> itemIds, int? zoneId)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.PutawayZoneId, zoneId))
            .ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetReplenishmentZoneAsync(IReadOnlyList<int> itemIds, int? zoneId)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.ReplenishmentZoneId, zoneId))
            .ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Unlike `SetAssignableLocationForItemAsync`, this bulk path changes only the item column and
    /// leaves existing order lines as they are. The location id is not checked.
    /// </summary>
    public async Task<ErrorOr<Success>> SetHomeLocationAsync(IReadOnlyList<int> itemIds, int? locationId)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.HomeLocationId, locationId))
            .ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetPreferredPutawayLocationAsync(IReadOnlyList<int> itemIds, int? locationId)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        // The location is checked here only when a value is given. Null skips the check and clears
        // the preferred location.
        if (locationId.HasValue)
        {
            var locId = locationId.Value;
            if (!await _db.Locations.AnyAsync(l => l.Id == locId).ConfigureAwait(false))
            {
                return Error.NotFound("General.NotFound", "Could not find location.");
            }
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.PreferredPutawayLocationId, locationId))
            .ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> AddDedicatedLocationAsync(IReadOnlyList<int> itemIds, int locationId)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        // The location must exist before any item is loaded. Items are then loaded tracked with
        // their dedicated locations so the many-to-many link can be added through the navigation.
        var location = await _db.Locations
            .Where(l => l.Id == locationId)
            .FirstOrDefaultAsync().ConfigureAwait(false);

        if (location is null)
        {
            return Error.NotFound("General.NotFound", "Could not find location.");
        }

        var items = await _db.ItemMasters
            .Include(i => i.DedicatedLocations)
            .Where(i => itemIds.Contains(i.Id))
            .ToListAsync().ConfigureAwait(false);

        foreach (var item in items)
        {
            // `UpdatedDateTime` is set only on items that actually gain the link. Items already
            // holding this location are left unchanged.
            if (!item.DedicatedLocations.Any(dl => dl.Id == location.Id))
            {
                item.DedicatedLocations.Add(location);
                item.UpdatedDateTime = DateTime.UtcNow;
            }
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> ClearDedicatedLocationsAsync(IReadOnlyList<int> itemIds)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        var items = await _db.ItemMasters
            .Include(i => i.DedicatedLocations)
            .Where(i => itemIds.Contains(i.Id))
            .ToListAsync().ConfigureAwait(false);

        foreach (var item in items)
        {
            // Clearing the navigation removes only the item-to-location links, not the locations
            // themselves. Items without links keep their `UpdatedDateTime`.
            if (item.DedicatedLocations.Count != 0)
            {
                item.DedicatedLocations.Clear();
                item.UpdatedDateTime = DateTime.UtcNow;
            }
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetPickfaceMinQuantityAsync(IReadOnlyList<int> itemIds, int quantity)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        // The quantity is written as given to every matched item. The same applies to the
        // pickface, cell and facility setters below.
        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.PickfaceMinQuantity, quantity)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetPickfaceMaxQuantityAsync(IReadOnlyList<int> itemIds, int quantity)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.PickfaceMaxQuantity, quantity)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetCellMaxQuantityAsync(IReadOnlyList<int> itemIds, int quantity)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.CellMaxQuantity, quantity)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetFacilityMinQuantityAsync(IReadOnlyList<int> itemIds, int quantity)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.FacilityMinQuantity, quantity)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetFacilityMaxQuantityAsync(IReadOnlyList<int> itemIds, int quantity)
    {
        if (itemIds.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.FacilityMaxQuantity, quantity)).ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Resolves the item number within the client's scope, returns the resolution errors if it
    /// fails, and otherwise deletes by id.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(string itemNumber, string client, string updatedBy)
    {
        var itemResult = await ResolveItemAsync(itemNumber, new NameOrIdData(client)).ConfigureAwait(false);

        if (itemResult.IsError)
        {
            return itemResult.Errors;
        }

        return await DeleteAsync(itemResult.Value.Id, updatedBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> DeleteAsync(int itemId, string updatedBy)
    {
        // The existence check exists so that a single missing id gives a NotFound. It then
        // delegates to the collection overload with a one-element array.
        var itemExists = await _db.ItemMasters.AnyAsync(i => i.Id == itemId).ConfigureAwait(false);

        if (!itemExists)
        {
            return Error.NotFound("General.NotFound", "Could not find item.");
        }

        return await DeleteAsync(new[] { itemId }, updatedBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> SetAssignableLocationForItemAsync(int itemId, int locationId, AssignableLocationType locationType)
    {
        // `DedicatedLocations` is included so the Dedicated branch can check for an existing link
        // in memory.
        var item = await _db.ItemMasters
            .Include(im => im.DedicatedLocations)
            .Where(im => im.Id == itemId)
            .FirstOrDefaultAsync().ConfigureAwait(false);

        if (item is null)
        {
            return Error.NotFound("General.NotFound", "Could not find item with given id.");
        }

        var location = await _db.Locations
            .Where(l => l.Id == locationId)
            .FirstOrDefaultAsync().ConfigureAwait(false);

        if (location is null)
        {
            return Error.NotFound("General.NotFound", "Could not find location with given id.");
        }

        // The settings are read only to decide, in the Home branch, whether open order lines
        // follow the item's new home location.
        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

        // Update relevant location
        if (locationType == AssignableLocationType.Home)
        {
            // If allocation method is by Home Location
            // then update the item's existing order lines
            if (settings.AllocationMethod == AllocationMethod.HomeLocation)
            {
                // Order lines are moved only when the item already had a home location. Every
                // order line for the item gets both its home and pick location set to the new
                // location, and these are saved before the item itself changes.
                if (item.HomeLocationId.HasValue)
                {
                    var orderDetails = await _db.OrderDetails
                        .Where(od => od.ItemMasterId == item.Id)
                        .ToListAsync().ConfigureAwait(false);

                    foreach (var od in orderDetails)
                    {
                        od.HomeLocationId = location.Id;
                        od.PickLocationId = location.Id;
                    }

                    await _db.SaveChangesAsync().ConfigureAwait(false);
                }
            }

            // This is set after the order lines are handled, regardless of the allocation method,
            // and is saved by the final `SaveChangesAsync`.
            item.HomeLocationId = location.Id;
        }
        else if (locationType == AssignableLocationType.Dedicated)
        {
            // DedicatedLocations is included in the item query above, so the location is added
            // only when it is not already linked.
            if (!item.DedicatedLocations.Any(dl => dl.Id == location.Id))
            {
                item.DedicatedLocations.Add(location);
            }
        }
        else if (locationType == AssignableLocationType.Preferred)
        {
            item.PreferredPutawayLocationId = location.Id;
        }

        // If the location type matches none of the branches, nothing changes, but this save still
        // runs and success is returned.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
