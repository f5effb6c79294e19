/*
 * Adds and updates Location rows from legacy import data matched by location name, relying on
 * LocationServiceBase for the context and the unknown-location name. The add, update and
 * add-or-update entry points all end in SaveAsync. SaveAsync resolves zone and area names to ids,
 * refuses the unknown location, writes only the supplied fields and saves. ImportAsync wraps the
 * add-or-update path in an ErrorOr result that carries the location id, and GetEmptyLocationsAsync
 * lists the locations that hold no inventory rows.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// ILegacyLocationService on ManagerContext. The unknown location is the one of LocationServiceBase;
/// zones and areas are found by name alone, as the legacy imports give no facility.
/// </summary>
[Obsolete("This is used for WMS Fusion and legacy web APIs only.")]
public class LegacyLocationService(ManagerContext db) : LocationServiceBase(db), ILegacyLocationService
{
    public async Task<LegacyImportResponse> AddLocationAsync(DeprecatedImportLocation location)
    {
        if (string.IsNullOrWhiteSpace(location.Name))
        {
            return LegacyImportResponse.Error("Location name can't be blank.");
        }

        // An existing name gives a Duplicate response, not an update.
        if (await _db.Locations.AnyAsync(l => l.Name == location.Name).ConfigureAwait(false))
        {
            return LegacyImportResponse.Duplicate("Location {0} already exists.", location.Name);
        }

        return await SaveAsync(new Location(), location).ConfigureAwait(false);
    }

    public async Task<LegacyImportResponse> UpdateLocationAsync(DeprecatedImportLocation location)
    {
        // Update matches by name, so a location cannot be renamed here: Name is written back with
        // the same value.
        Location? existing = await _db.Locations.FirstOrDefaultAsync(l => l.Name == location.Name).ConfigureAwait(false);
        if (existing is null)
        {
            return LegacyImportResponse.Error("Could not find location {0}.", location.Name);
        }

        return await SaveAsync(existing, location).ConfigureAwait(false);
    }

    public async Task<LegacyImportResponse> AddOrUpdateLocationAsync(DeprecatedImportLocation location)
    {
        bool exists = await _db.Locations.AnyAsync(l => l.Name == location.Name).ConfigureAwait(false);
        // Each branch queries by name again.
        return exists
            ? await UpdateLocationAsync(location).ConfigureAwait(false)
            : await AddLocationAsync(location).ConfigureAwait(false);
    }

    /// <summary>
    /// Only the fields supplied (not null) are written; zones and the area must exist by name.
    /// </summary>
    private async Task<LegacyImportResponse> SaveAsync(Location target, DeprecatedImportLocation data)
    {
        // This check covers both add and update, so the unknown location can be neither created
        // nor changed here.
        if (data.Name == GetUnknownLocationName())
        {
            return LegacyImportResponse.Error("Can't change the {0} location.", data.Name);
        }

        var zoneId = await FindZoneIdAsync(data.Zone).ConfigureAwait(false);
        var putawayZoneId = await FindZoneIdAsync(data.PutawayZone).ConfigureAwait(false);
        var areaId = string.IsNullOrWhiteSpace(data.AreaName)
            ? null
            : await _db.Areas.Where(a => a.Name == data.AreaName).Select(a => (int?)a.Id).FirstOrDefaultAsync().ConfigureAwait(false);
        // FindZoneIdAsync gives 0 for a name no zone has, and an area that is named but missing
        // gives null. For example, Zone found as 4 with PutawayZone missing gives 0, and the whole
        // save is refused before any field changes.
        if (zoneId == 0 || putawayZoneId == 0 || (!string.IsNullOrWhiteSpace(data.AreaName) && areaId is null))
        {
            return LegacyImportResponse.Error("Could not find the zone or area of location {0}.", data.Name);
        }

        DateTime now = DateTime.UtcNow;
        target.Name = data.Name;
        // A blank display name keeps the current one, or uses Name when the location has none yet,
        // as with every new location.
        target.DisplayName = string.IsNullOrWhiteSpace(data.DisplayName) ? (string.IsNullOrWhiteSpace(target.DisplayName) ? data.Name : target.DisplayName) : data.DisplayName;
        // Each nullable field is written only when it has a value, so an update with nulls keeps
        // what is stored.
        if (data.LocationType is { } type) target.LocType = type;
        if (data.PickSequence is { } pick) target.PickSequence = pick;
        if (data.AllocationSequence is { } alloc) target.AllocationSequence = alloc;
        if (data.PutawaySequence is { } put) target.PutawaySequence = put;
        if (data.MultipleItems is { } multi) target.MultipleItems = multi;
        if (data.PickLast is { } last) target.PickLast = last;
        if (data.LocationSize is { } size) target.Size = size;
        if (data.Group is not null) target.Group = data.Group;
        if (data.Aisle is { } aisle) target.Aisle = aisle;
        if (data.Row is { } row) target.Row = row;
        if (data.Bay is { } bay) target.Bay = bay;
        if (data.Tier is { } tier) target.Tier = tier;
        if (data.Slot is { } slot) target.Slot = slot;
        if (data.CustomField1 is not null) target.CustomField1 = data.CustomField1;
        if (data.CustomField2 is not null) target.CustomField2 = data.CustomField2;
        if (data.CustomField3 is not null) target.CustomField3 = data.CustomField3;
        if (data.CustomField4 is not null) target.CustomField4 = data.CustomField4;
        if (data.CustomField5 is not null) target.CustomField5 = data.CustomField5;
        // A null zone, putaway zone or area id means no name was given, so the current link stays.
        if (zoneId is not null) target.ZoneId = zoneId;
        if (putawayZoneId is not null) target.PutawayZoneId = putawayZoneId;
        if (areaId is not null) target.AreaId = areaId;
        target.LastUpdated = now;
        target.UpdatedDateTime = now;

        // Id 0 marks a location not yet in the database; only such a location gets CreatedDateTime
        // and is added.
        if (target.Id == 0)
        {
            target.CreatedDateTime = now;
            _db.Locations.Add(target);
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return LegacyImportResponse.Success("Location {0} saved.", data.Name);
    }

    /// <summary>
    /// null for no name, 0 for a name no zone has.
    /// </summary>
    private async Task<int?> FindZoneIdAsync(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        // FirstOrDefaultAsync over int ids gives 0 when no zone matches, and SaveAsync treats that
        // as not found.
        return await _db.Zones.Where(z => z.Name == name).Select(z => z.Id).FirstOrDefaultAsync().ConfigureAwait(false);
    }

    public async Task<ErrorOr<int>> ImportAsync(LegacyImportLocation data)
    {
        var response = await AddOrUpdateLocationAsync(new DeprecatedImportLocation
        {
            Name = data.Name,
            DisplayName = data.DisplayName,
            LocationType = data.LocationType,
            PickSequence = data.PickSequence,
            AllocationSequence = data.AllocationSequence,
            PutawaySequence = data.PutawaySequence,
            MultipleItems = data.MultipleItems,
            PickLast = data.PickLast,
            EnableReplenish = data.EnableReplenish,
            Group = data.Group,
            AreaName = data.Area,
            Zone = data.Zone,
            PutawayZone = data.PutawayZone,
            LocationSize = data.LocationSize,
            Aisle = data.Aisle,
            Row = data.Row,
            Bay = data.Bay,
            Tier = data.Tier,
            Slot = data.Slot,
            CustomField1 = data.CustomField1,
            CustomField2 = data.CustomField2,
            CustomField3 = data.CustomField3,
            CustomField4 = data.CustomField4,
            CustomField5 = data.CustomField5,
        }).ConfigureAwait(false);

        // Any non-zero ErrorCode becomes a validation error that carries the response message.
        if (response.ErrorCode != 0)
        {
            return Error.Validation("General.Validation", response.Message);
        }

        // Read back by name after the save, so the id is returned for both new and updated
        // locations.
        return await _db.Locations.Where(l => l.Name == data.Name).Select(l => l.Id).FirstAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Empty means no inventory rows at all; the unknown location is never returned.
    /// </summary>
    public async Task<List<Location>> GetEmptyLocationsAsync(LocationType? LocationType, int? Zone, int? Area, int? Row, int? Bay, int? Tier)
    {
        string unknown = GetUnknownLocationName();
        // A location with an inventory row of quantity 0 still counts as occupied, since only the
        // presence of a row is tested.
        var query = _db.Locations
            .AsNoTracking()
            .Where(l => !l.Inventories.Any() && l.Name != unknown);

        // Each filter that is given narrows the list further, and a null skips it, so with no
        // filters every empty location is listed.
        if (LocationType is { } type) query = query.Where(l => l.LocType == type);
        if (Zone is { } zoneId) query = query.Where(l => l.ZoneId == zoneId);
        if (Area is { } areaId) query = query.Where(l => l.AreaId == areaId);
        if (Row is { } row) query = query.Where(l => l.Row == row);
        if (Bay is { } bay) query = query.Where(l => l.Bay == bay);
        if (Tier is { } tier) query = query.Where(l => l.Tier == tier);

        // Ordered by putaway sequence, with the name breaking ties.
        return await query
            .OrderBy(l => l.PutawaySequence)
            .ThenBy(l => l.Name)
            .ToListAsync()
            .ConfigureAwait(false);
    }
}
