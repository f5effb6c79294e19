/*
 * Updates existing items from request rows that name their client, locations and zones either by
 * id or by name. Each list overload walks the rows in order, resolves the item, its finalized
 * number, client and links into a ResolvedRow, and collects every row's errors instead of stopping
 * at the first one; only when no row failed does ApplyAsync copy the fields onto the tracked
 * entities and save once. The single-row overloads wrap their row in a one-element array and reuse
 * the list path. PatchAsync takes its own path, finding the item by finalized number and changing
 * only the fields the caller names.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.ItemAliases;
using CYNOTIA.Mgr.Services.Items.Core;
using CYNOTIA.Mgr.Services.Items.Core.Models;
using CYNOTIA.Mgr.Services.Items.Update.Models;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Locations.Models;
using CYNOTIA.Mgr.Services.Tags;

namespace CYNOTIA.Mgr.Services.Items.Update;

/// <summary>
/// Default implementation of IItemUpdateService. A list update checks every row before any row is
/// written, so one bad row leaves all items as they were.
/// </summary>
public class ItemUpdateService : ItemServiceBase, IItemUpdateService
{
    /// <summary>
    /// Replaces an item's attached tags, both in ApplyAsync for full updates and in PatchAsync when
    /// Tags is named.
    /// </summary>
    private readonly ITagService _tagService;

    public ItemUpdateService(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        ILocationService locationService,
        IItemAliasService itemAliasService,
        IClientService clientService,
        ITagService tagService)
        : base(db, appSettingsService, locationService, itemAliasService, clientService)
    {
        _tagService = tagService;
    }

    /// <summary>
    /// The links of one row, resolved to ids.
    /// </summary>
    private sealed class ResolvedRow
    {
        /// <summary>
        /// The request row as given; ApplyAsync copies its scalar fields straight onto Item.
        /// </summary>
        public required UpdateItemBase Data { get; init; }
        /// <summary>
        /// Loaded by ResolveCommonAsync with DedicatedLocations and Tags included and tracked by
        /// _db, so the edits ApplyAsync makes to it are written by its single save.
        /// </summary>
        public required ItemMaster Item { get; init; }
        /// <summary>
        /// The finalized number, carrying the client prefix when the Customer Portal is on;
        /// Data.ItemNumber keeps the number as sent and becomes ClientItemNumber.
        /// </summary>
        public required string ItemNumber { get; init; }
        /// <summary>
        /// Null here clears the item's client in ApplyAsync, as null does for each link field
        /// below.
        /// </summary>
        public int? ClientId { get; init; }
        public int? HomeLocationId { get; init; }
        public int? PreferredPutawayLocationId { get; init; }
        public int? PutawayZoneId { get; init; }
        public int? ReplenishmentZoneId { get; init; }
        /// <summary>
        /// Entities rather than ids, because ApplyAsync adds them to the item's DedicatedLocations
        /// navigation collection.
        /// </summary>
        public required List<Location> DedicatedLocations { get; init; }
    }

    /// <summary>
    /// A single row gets exactly the list checks, so its errors say "row 0".
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(UpdateItemWithIds data, AddOrUpdateItemConfig options, string createdBy)
    {
        return await UpdateAsync(new[] { data }, options, createdBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> UpdateAsync(UpdateItemWithNames data, AddOrUpdateItemConfig options, string createdBy)
    {
        return await UpdateAsync(new[] { data }, options, createdBy).ConfigureAwait(false);
    }

    /// <summary>
    /// Row checks run one after another: item and number, then location ids, then zone ids; a
    /// failing check records its error and skips to the next row.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(IReadOnlyList<UpdateItemWithIds> data, AddOrUpdateItemConfig options, string createdBy)
    {
        // Rejected before any query is made.
        if (data.Count == 0)
            return Error.Validation("General.Validation", "At least one item must be provided.");

        // The unknown location's name and id are read once for the whole batch; the id is what
        // rows are compared to, the name only appears in error text.
        var unknownName = _locationService.GetUnknownLocationName();
        var unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

        var rows = new List<ResolvedRow>();
        var errors = new List<Error>();
        for (var i = 0; i < data.Count; i++)
        {
            var row = data[i];
            // The id form is passed; with the Customer Portal off ResolveCommonAsync returns no
            // client id and the raw row.ClientId is used further down.
            var common = await ResolveCommonAsync(row, new NameOrIdData(row.ClientId), i).ConfigureAwait(false);
            if (common.IsError) { errors.AddRange(common.Errors); continue; }

            var locationIds = new List<int>();
            if (row.HomeLocationId is { } home)
            {
                // A home location equal to the unknown location fails the whole row, skipping its
                // remaining checks.
                if (home == unknownId)
                {
                    errors.Add(Error.Conflict("General.Conflict", $"Can't assign the {unknownName} location as a home location (row {i})."));
                    continue;
                }
                locationIds.Add(home);
            }
            // The preferred putaway location is not compared with the unknown location; it is only
            // checked for existence below.
            if (row.PreferredPutawayLocationId is { } preferred) locationIds.Add(preferred);
            foreach (var dedicatedId in row.DedicatedLocationIds ?? [])
            {
                if (dedicatedId == unknownId)
                {
                    errors.Add(Error.Conflict("General.Conflict", $"Can't assign the {unknownName} location as a dedicated location (row {i})."));
                    // This continue only skips the id inside the foreach; the error already
                    // recorded still makes the batch fail, while the rest of the row is checked.
                    continue;
                }
                locationIds.Add(dedicatedId);
            }

            // Distinct lets an id used twice be queried and reported once; for example ids 5, 7, 5
            // become 5 and 7, and if only 5 exists the error lists "7".
            var distinctIds = locationIds.Distinct().ToArray();
            var locations = await _db.Locations
                .Where(l => distinctIds.Contains(l.Id))
                .ToDictionaryAsync(l => l.Id)
                .ConfigureAwait(false);
            var missing = distinctIds.Where(id => !locations.ContainsKey(id)).ToArray();
            if (missing.Length > 0)
            {
                errors.Add(Error.NotFound("General.NotFound", $"Could not find locations with the following IDs: {string.Join(", ", missing)} (row {i})."));
                continue;
            }

            // Null zone ids are dropped and a zone used for both putaway and replenishment is
            // looked up once; Except leaves the ids the query did not return.
            var zoneIds = new[] { row.PutawayZoneId, row.ReplenishmentZoneId }.Where(z => z.HasValue).Select(z => z!.Value).Distinct().ToArray();
            var foundZones = await _db.Zones.Where(z => zoneIds.Contains(z.Id)).Select(z => z.Id).ToListAsync().ConfigureAwait(false);
            var missingZones = zoneIds.Except(foundZones).ToArray();
            if (missingZones.Length > 0)
            {
                errors.Add(Error.NotFound("General.NotFound", $"Could not find zones with the following IDs: {string.Join(", ", missingZones)} (row {i})."));
                continue;
            }

            // ClientId is the resolved client's id when the portal is on and the unchecked
            // row.ClientId otherwise; the dedicated-location indexer always finds its key, since
            // every id passed the missing check.
            rows.Add(new ResolvedRow
            {
                Data = row,
                Item = common.Value.Item,
                ItemNumber = common.Value.ItemNumber,
                ClientId = common.Value.ClientId ?? row.ClientId,
                HomeLocationId = row.HomeLocationId,
                PreferredPutawayLocationId = row.PreferredPutawayLocationId,
                PutawayZoneId = row.PutawayZoneId,
                ReplenishmentZoneId = row.ReplenishmentZoneId,
                DedicatedLocations = (row.DedicatedLocationIds ?? []).Distinct().Select(id => locations[id]).ToList()
            });
        }

        // Any error from any row returns here, before ApplyAsync changes a tracked entity, so no
        // item is written.
        if (errors.Count > 0) return errors;
        return await ApplyAsync(rows, createdBy).ConfigureAwait(false);
    }

    /// <summary>
    /// Location names for the whole batch are resolved in one query, and stubs are made before any
    /// row is resolved; zone names are also looked up once for all rows.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(IReadOnlyList<UpdateItemWithNames> data, AddOrUpdateItemConfig options, string createdBy)
    {
        if (data.Count == 0)
            return Error.Validation("General.Validation", "At least one item must be provided.");

        var unknownName = _locationService.GetUnknownLocationName();
        var unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

        // Every named location of the batch is resolved at once; unknown names become stubs only
        // when the options allow it.
        var errors = new List<Error>();
        // Case is ignored, so "A-01" in one row and "a-01" in another count as one name, queried
        // and stubbed once.
        var allNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < data.Count; i++)
        {
            var row = data[i];
            // Compared by name before any query; the preferred putaway name is not tested here.
            if (!string.IsNullOrWhiteSpace(row.HomeLocation) && row.HomeLocation.Equals(unknownName, StringComparison.OrdinalIgnoreCase))
                errors.Add(Error.Conflict("General.Conflict", $"Can't assign the {unknownName} location as a home location (row {i})."));
            foreach (var name in row.DedicatedLocations ?? [])
                if (!string.IsNullOrWhiteSpace(name) && name.Equals(unknownName, StringComparison.OrdinalIgnoreCase))
                    errors.Add(Error.Conflict("General.Conflict", $"Can't assign the {unknownName} location as a dedicated location (row {i})."));

            foreach (var name in new[] { row.HomeLocation, row.PreferredPutawayLocation }.Concat(row.DedicatedLocations ?? []))
                if (!string.IsNullOrWhiteSpace(name)) allNames.Add(name);
        }
        // Returning here means no stub location is created for a batch with an unknown-location
        // conflict.
        if (errors.Count > 0) return errors;

        // The query match follows the database's comparison of names; the dictionary then finds
        // entries whatever the case of the request's name.
        var locationMap = await _db.Locations
            .Where(l => allNames.Contains(l.Name))
            .ToDictionaryAsync(l => l.Name, StringComparer.OrdinalIgnoreCase)
            .ConfigureAwait(false);
        var unmatched = allNames.Where(n => !locationMap.ContainsKey(n)).ToList();
        if (unmatched.Count > 0)
        {
            // Without the option the whole batch fails, listing every missing name at once.
            if (!options.CreateMissingLocations)
            {
                return Error.Validation("General.Validation",
                    "Item can't be updated since the option to create missing locations isn't enabled, and the following locations don't exist in the system: "
                    + string.Join(", ", unmatched));
            }

            // The ids returned are reloaded as entities from _db so that the map, and then the
            // dedicated-location collections, hold tracked Location objects.
            var stubsResult = await _locationService.CreateStubsAsync(new CreateStubLocations { LocationNames = unmatched }).ConfigureAwait(false);
            if (stubsResult.IsError) return stubsResult.Errors;

            var stubs = await _db.Locations.Where(l => stubsResult.Value.Contains(l.Id)).ToListAsync().ConfigureAwait(false);
            foreach (var stub in stubs)
                locationMap[stub.Name] = stub;
        }

        var zoneNames = data.SelectMany(r => new[] { r.PutawayZone, r.ReplenishmentZone })
            .Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n!).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        var zoneMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // TryAdd keeps the first of two zones whose names differ only in case instead of throwing.
        foreach (var zone in await _db.Zones.AsNoTracking().Where(z => zoneNames.Contains(z.Name)).Select(z => new { z.Id, z.Name }).ToListAsync().ConfigureAwait(false))
            zoneMap.TryAdd(zone.Name, zone.Id);

        // After the stub step every nonblank name is in the map, so a null result comes from a
        // blank name.
        Location? Lookup(string? name) =>
            !string.IsNullOrWhiteSpace(name) && locationMap.TryGetValue(name, out var loc) ? loc : null;
        // An unknown zone name yields null, so unlike the id path a zone that does not exist
        // clears the field instead of failing the row.
        int? Zone(string? name) =>
            !string.IsNullOrWhiteSpace(name) && zoneMap.TryGetValue(name, out var id) ? id : null;

        var rows = new List<ResolvedRow>();
        for (var i = 0; i < data.Count; i++)
        {
            var row = data[i];
            var common = await ResolveCommonAsync(row, new NameOrIdData(row.Client), i).ConfigureAwait(false);
            if (common.IsError) { errors.AddRange(common.Errors); continue; }

            int? clientId = common.Value.ClientId;
            // With the portal off the client is matched by exact name; no match gives null, which
            // clears the item's client.
            if (clientId is null && !string.IsNullOrWhiteSpace(row.Client))
            {
                var client = await _db.Clients.FirstOrDefaultAsync(c => c.ClientName == row.Client).ConfigureAwait(false);
                clientId = client?.Id;
            }

            var home = Lookup(row.HomeLocation);
            // Repeats the unknown-location test by id on the resolved home location; the earlier
            // test compared names only.
            if (home is not null && home.Id == unknownId)
            {
                errors.Add(Error.Conflict("General.Conflict", $"Can't assign the {unknownName} location (row {i})."));
                continue;
            }

            rows.Add(new ResolvedRow
            {
                Data = row,
                Item = common.Value.Item,
                ItemNumber = common.Value.ItemNumber,
                ClientId = clientId,
                HomeLocationId = home?.Id,
                PreferredPutawayLocationId = Lookup(row.PreferredPutawayLocation)?.Id,
                PutawayZoneId = Zone(row.PutawayZone),
                ReplenishmentZoneId = Zone(row.ReplenishmentZone),
                DedicatedLocations = (row.DedicatedLocations ?? []).Select(Lookup).OfType<Location>().Distinct().ToList()
            });
        }

        // Row errors, including ones from ResolveCommonAsync, abort the batch before anything is
        // applied.
        if (errors.Count > 0) return errors;
        return await ApplyAsync(rows, createdBy).ConfigureAwait(false);
    }

    /// <summary>
    /// Only fields named in providedFields change; Tags, when named, replaces the item's tags.
    /// </summary>
    public async Task<ErrorOr<Success>> PatchAsync(string itemNumber, string client, PatchItem data, HashSet<string> providedFields)
    {
        // Rejected before the item is looked up.
        if (providedFields.Count == 0)
            return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");

        // The client is given by name; with the portal on, the lookup uses the prefixed number.
        var itemResult = await ResolveItemAsync(itemNumber, new NameOrIdData(client)).ConfigureAwait(false);
        if (itemResult.IsError) return itemResult.Errors;
        var item = itemResult.Value;

        // The returned Value is used as a changed flag; an error from the applier ends the call
        // before any save.
        var patchResult = PatchApplier.Apply(data, item, providedFields);
        if (patchResult.IsError) return patchResult.Errors;
        var changed = patchResult.Value;

        // Tags are handled outside the applier; the collection is loaded explicitly because
        // ResolveItemAsync does not include it, and naming Tags counts as a change even if the set
        // stays the same.
        if (providedFields.Contains(nameof(PatchItem.Tags)))
        {
            await _db.Entry(item).Collection(i => i.Tags).LoadAsync().ConfigureAwait(false);
            await _tagService.ReplaceAttachedTagsAsync(item.Tags, data.Tags ?? [], item.UpdatedBy).ConfigureAwait(false);
            changed = true;
        }

        // Nothing is saved, and UpdatedDateTime is left as it was, when no named field changed.
        if (changed)
        {
            item.UpdatedDateTime = DateTime.UtcNow;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }

    /// <summary>
    /// Finds the row's item by id and finalizes its number; a new number must not belong to another
    /// item.
    /// </summary>
    private async Task<ErrorOr<(ItemMaster Item, string ItemNumber, int? ClientId)>> ResolveCommonAsync(UpdateItemBase row, NameOrIdData client, int rowIndex)
    {
        // Checked before any query; the error carries the row index.
        if (string.IsNullOrWhiteSpace(row.ItemNumber))
            return Error.Validation("General.Validation", $"Item number can't be blank (row {rowIndex}).");

        // Both collections are included because ApplyAsync clears and refills DedicatedLocations
        // and replaces Tags on this same tracked entity.
        var item = await _db.ItemMasters
            .Include(i => i.DedicatedLocations)
            .Include(i => i.Tags)
            .FirstOrDefaultAsync(i => i.Id == row.Id)
            .ConfigureAwait(false);
        if (item is null)
            return Error.NotFound("General.NotFound", $"Could not find item with id {row.Id} (row {rowIndex}).");

        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (settings is null)
            return Error.Failure("General.Failure", "Failed to retrieve app settings.");

        var itemNumber = row.ItemNumber;
        int? clientId = null;
        // With the portal on the client must resolve and the number gets its prefix; with it off
        // the number stays as given and clientId stays null.
        if (settings.CustomerPortal)
        {
            var clientResult = await ResolveClientAsync(client).ConfigureAwait(false);
            if (clientResult.IsError) return clientResult.Errors;
            clientId = clientResult.Value.Id;
            itemNumber = _clientService.GetClientItemNumber(clientResult.Value, row.ItemNumber);
        }

        // The query excludes this item, so keeping its own number never conflicts; a case-only
        // change such as "ABC" to "abc" differs by ordinal compare and still runs the query.
        if (!string.Equals(itemNumber, item.ItemNumber, StringComparison.Ordinal)
            && await _db.ItemMasters.AnyAsync(i => i.ItemNumber == itemNumber && i.Id != item.Id).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"An item already exists with the number '{itemNumber}' (row {rowIndex}).");
        }

        return (item, itemNumber, clientId);
    }

    private async Task<ErrorOr<Success>> ApplyAsync(List<ResolvedRow> rows, string updatedBy)
    {
        // Catches two rows of one batch that finalize to the same number ignoring case, which
        // ResolveCommonAsync cannot see because it only checks stored items; rows "ab-1" and
        // "AB-1" reject the whole batch.
        var repeated = rows.GroupBy(r => r.ItemNumber, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        if (repeated.Count > 0)
            return Error.Conflict("General.Conflict", $"Item numbers given more than once: {string.Join(", ", repeated)}.");

        // One timestamp is shared by every updated item and history log of the batch.
        var now = DateTime.UtcNow;
        foreach (var row in rows)
        {
            var item = row.Item;
            var data = row.Data;

            item.ItemNumber = row.ItemNumber;
            item.ClientItemNumber = data.ItemNumber;
            item.ItemDescription = data.ItemDescription;
            item.Category = data.Category;
            item.SubCategory = data.SubCategory;
            item.ItemWeight = data.ItemWeight;
            item.ItemCube = data.ItemCube;
            item.Length = data.Length;
            item.Width = data.Width;
            item.Height = data.Height;
            item.UnitCost = data.UnitCost;
            item.ImageUrl = data.ImageUrl;
            item.Department = data.Department;
            item.ReorderPoint = data.ReorderPoint;
            item.PickfaceMaxQuantity = data.PickfaceMaxQuantity;
            item.PickfaceMinQuantity = data.PickfaceMinQuantity;
            item.CellMaxQuantity = data.CellMaxQuantity;
#pragma warning disable CS0618 // the obsolete area limits are still part of the request
            item.AreaMaxQuantity = data.AreaMaxQuantity;
            item.AreaMinQuantity = data.AreaMinQuantity;
#pragma warning restore CS0618
            item.CaseQuantity = data.CaseQuantity;
            item.HTSCode = data.HTSCode;
            item.CountryOfOrigin = data.CountryOfOrigin;
            item.Value = data.Value;
            item.IsHazardous = data.IsHazardous;
            item.IsActive = data.IsActive;
            item.RequireLotNumber = data.RequireLotNumber;
            item.RequireSerialNumber = data.RequireSerialNumber;
            item.EnableRestock = data.EnableRestock;
            item.RequireProductionDate = data.RequireProductionDate;
            item.NonInventoryItem = data.NonInventoryItem;
            // Bundle items are always set to BuyOnly, whatever the request says.
            item.MakeBuyPolicy = item.FulfillmentType == FulfillmentType.Bundle ? MakeBuyPolicy.BuyOnly : data.MakeBuyPolicy;
            item.ProductionLeadTimeDays = data.ProductionLeadTimeDays;
            // Only StandardYield is kept when the request leaves it null; the other nullable
            // fields are overwritten with null.
            if (data.StandardYield.HasValue)
                item.StandardYield = data.StandardYield.Value;
            item.ExternalId = data.ExternalId;
            item.CustomField1 = data.CustomField1;
            item.CustomField2 = data.CustomField2;
            item.CustomField3 = data.CustomField3;
            item.CustomField4 = data.CustomField4;

            // The links are replaced wholesale, so a null in the row removes the existing link.
            item.ClientId = row.ClientId;
            item.HomeLocationId = row.HomeLocationId;
            item.PreferredPutawayLocationId = row.PreferredPutawayLocationId;
            item.PutawayZoneId = row.PutawayZoneId;
            item.ReplenishmentZoneId = row.ReplenishmentZoneId;
            // Clear then Add rewrites the dedicated-location set; it relies on the collection
            // having been included in ResolveCommonAsync.
            item.DedicatedLocations.Clear();
            foreach (var location in row.DedicatedLocations)
                item.DedicatedLocations.Add(location);

            await _tagService.ReplaceAttachedTagsAsync(item.Tags, data.Tags, updatedBy).ConfigureAwait(false);

            item.UpdatedBy = updatedBy;
            item.UpdatedDateTime = now;

            // One history entry per row, recording the values after the update.
            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = HistoryLogRecordType.ItemUpdated,
                ItemNumber = item.ItemNumber,
                ItemDescription = item.ItemDescription,
                User = updatedBy,
                RecordDateTime = now,
                CustomField1 = item.CustomField1,
                CustomField2 = item.CustomField2,
                CustomField3 = item.CustomField3,
                CustomField4 = item.CustomField4
            });
        }

        // One save writes every row's changes and history logs together.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }
}
