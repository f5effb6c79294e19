/*
 * Holds the steps that location create, update and import share: validating the name, turning
 * facility and zone ids or names into a Links value, and copying a request plus its Links onto a
 * Location entity. Callers validate and resolve first, call Apply only after both succeed, and
 * save on their own.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Locations.Models;

namespace CYNOTIA.Mgr.Services.Locations;

/// <summary>
/// Checks and mapping shared by location create, update and import: names are unique across all
/// locations, zones given by name are found within the location's facility.
/// </summary>
internal static class LocationRequests
{
    /// <summary>
    /// The system location that stands for "no known location"; the SQL views match this name.
    /// </summary>
    internal const string UnknownLocationName = "UNKNOWN";

    /// <summary>
    /// Holds the resolved link ids. The default value has all three null, which Apply stores as no
    /// facility and no zones.
    /// </summary>
    internal readonly record struct Links(Guid? FacilityId, int? ZoneId, int? PutawayZoneId);

    /// <summary>
    /// Blank names are refused before the database is queried. exceptId lets an update keep its own
    /// name, because the location with that id is left out of the clash check; with null, no
    /// location is left out.
    /// </summary>
    internal static async Task<ErrorOr<Success>> ValidateNameAsync(ManagerContext db, string name, int? exceptId)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return Error.Validation("General.Validation", "Location name can't be blank.");
        }

        if (await db.Locations.AnyAsync(l => l.Name == name && l.Id != exceptId).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"A location already exists with the name '{name}'.");
        }

        return Result.Success;
    }

    internal static async Task<ErrorOr<Links>> CheckIdsAsync(ManagerContext db, Guid? facilityId, int? zoneId, int? putawayZoneId)
    {
        if (facilityId is { } fid && !await db.Facilities.AnyAsync(f => f.Id == fid).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find facility.");
        }

        // OfType<int> drops the null entries, so only ids that were given are checked, the zone
        // first and then the putaway zone. The first missing id is reported.
        foreach (int id in new[] { zoneId, putawayZoneId }.OfType<int>())
        {
            if (!await db.Zones.AnyAsync(z => z.Id == id).ConfigureAwait(false))
            {
                return Error.NotFound("General.NotFound", $"Could not find zone with id '{id}'.");
            }
        }

        return new Links(facilityId, zoneId, putawayZoneId);
    }

    /// <summary>
    /// A blank name means no link. A facility name that matches no row is NotFound; when several
    /// rows share the name, the first one returned is used.
    /// </summary>
    internal static async Task<ErrorOr<Links>> ResolveNamesAsync(ManagerContext db, string? facilityName, string? zoneName, string? putawayZoneName)
    {
        Guid? facilityId = null;
        if (!string.IsNullOrWhiteSpace(facilityName))
        {
            facilityId = await db.Facilities
                .Where(f => f.Name == facilityName)
                .Select(f => (Guid?)f.Id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            if (facilityId is null)
            {
                return Error.NotFound("General.NotFound", $"Could not find facility '{facilityName}'.");
            }
        }

        // Slot 0 holds the zone and slot 1 the putaway zone, in the same order as zoneNames and
        // the Links constructor.
        var zoneIds = new int?[2];
        string?[] zoneNames = [zoneName, putawayZoneName];
        for (var i = 0; i < zoneNames.Length; i++)
        {
            string? name = zoneNames[i];
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            // Zone names are only unique within a facility.
            if (facilityId is null)
            {
                // For example, a zone name given with a blank facility name gets this validation
                // error rather than a search across all facilities.
                return Error.Validation("General.Validation", $"A facility is required to find zone '{name}'.");
            }

            zoneIds[i] = await db.Zones
                .Where(z => z.Name == name && z.FacilityId == facilityId)
                .Select(z => (int?)z.Id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            if (zoneIds[i] is null)
            {
                return Error.NotFound("General.NotFound", $"Could not find zone '{name}' in facility '{facilityName}'.");
            }
        }

        return new Links(facilityId, zoneIds[0], zoneIds[1]);
    }

    /// <summary>
    /// Overwrites every request field; a blank DisplayName takes the Name.
    /// </summary>
    internal static void Apply(AddOrUpdateLocationBase data, Links links, Location location)
    {
        DateTime now = DateTime.UtcNow;
        location.Name = data.Name;
        // For example, Name "A-01" with DisplayName " " stores "A-01" in both fields.
        location.DisplayName = string.IsNullOrWhiteSpace(data.DisplayName) ? data.Name : data.DisplayName;
        location.LocType = data.LocationType;
        location.PickSequence = data.PickSequence;
        location.AllocationSequence = data.AllocationSequence;
        location.PutawaySequence = data.PutawaySequence;
        location.MultipleItems = data.MultipleItems;
        location.AllowMultipleLots = data.AllowMultipleLots;
        location.PickLast = data.PickLast;
        location.Size = data.LocationSize;
        location.Group = data.Group;
        location.Aisle = data.Aisle;
        location.Row = data.Row;
        location.Bay = data.Bay;
        location.Tier = data.Tier;
        location.Slot = data.Slot;
        location.CustomField1 = data.CustomField1;
        location.CustomField2 = data.CustomField2;
        location.CustomField3 = data.CustomField3;
        location.CustomField4 = data.CustomField4;
        location.CustomField5 = data.CustomField5;
        // Links are written even when null, so a full update clears any link the request leaves
        // out.
        location.FacilityId = links.FacilityId;
        location.ZoneId = links.ZoneId;
        location.PutawayZoneId = links.PutawayZoneId;
        location.LastUpdated = now;
        location.UpdatedDateTime = now;
        // An Id of 0 marks an entity not yet saved, so only new locations get CreatedDateTime;
        // updated locations keep theirs.
        if (location.Id == 0)
        {
            location.CreatedDateTime = now;
        }
    }
}
