/*
 * Drives the legacy zone and location services through one LegacyHost. A zone is created, a
 * location is imported into it by zone name, and deprecated add and update calls report integer
 * error codes. Empty locations are then filtered by type, zone and row, and deleting the zone
 * leaves its location with no ZoneId.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

/// <summary>Legacy locations and zones on the SQLite stand-in; nothing here needs SQL Server.</summary>
public class LegacyLocationTests
{
    [Fact]
    public async Task Zones_and_locations_import_by_name_and_empty_ones_are_found()
    {
        using var host = new LegacyHost();
        var zones = host.Get<ILegacyZoneService>();
        var locations = host.Get<ILegacyLocationService>();

        int zoneId = (await zones.CreateAsync(new Zone { Name = "Z1" })).Value;
        // A second zone with the same name is refused with a Conflict error rather than a new id.
        Assert.Equal(ErrorType.Conflict, (await zones.CreateAsync(new Zone { Name = "Z1" })).FirstError.Type);

        int id = (await locations.ImportAsync(new LegacyImportLocation { Name = "A-01", Zone = "Z1", LocationType = LocationType.Pick })).Value;
        // Deprecated calls report an int ErrorCode: Duplicate for an existing name, Error for a
        // zone name that matches no zone, and 0 for an update of an existing name.
        Assert.Equal(ErrorCodes.Duplicate, (await locations.AddLocationAsync(new DeprecatedImportLocation { Name = "A-01" })).ErrorCode);
        Assert.Equal(ErrorCodes.Error, (await locations.AddLocationAsync(new DeprecatedImportLocation { Name = "A-02", Zone = "nope" })).ErrorCode);
        Assert.Equal(0, (await locations.UpdateLocationAsync(new DeprecatedImportLocation { Name = "A-01", Row = 3 })).ErrorCode);

        await locations.GetUnknownLocationIdAsync();
        var empty = await locations.GetEmptyLocationsAsync(LocationType: LocationType.Pick, Zone: zoneId, Area: null, Row: 3, Bay: null, Tier: null);
        Assert.Equal(id, Assert.Single(empty).Id);
        Assert.Equal("A-01", Assert.Single(await locations.GetEmptyLocationsAsync(null, null, null, null, null, null)).Name);

        Assert.False((await zones.DeleteAsync(zoneId)).IsError);
        // AsNoTracking reads the stored row rather than the tracked entity, so the cleared ZoneId
        // must have been saved.
        Assert.Null(host.Db.Locations.AsNoTracking().Single(l => l.Id == id).ZoneId);
    }

    private static class ErrorCodes
    {
        public const int Error = 1;
        public const int Duplicate = 2;
    }
}
