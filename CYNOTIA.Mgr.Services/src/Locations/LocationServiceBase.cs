/*
 * Covers the UNKNOWN system location, creating stub locations, importing row by row, guarded
 * deletion and searching for empty locations. It reuses LocationRequests to resolve names and map
 * fields. Each change is saved as soon as it is made, through the context that derived classes
 * share via _db.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Locations.Models;

namespace CYNOTIA.Mgr.Services.Locations;

/// <summary>
/// The behaviour of ILocationService on ManagerContext. The unknown location is a system location
/// named UNKNOWN; it is created the first time it is asked for, and it can't be deleted.
/// </summary>
public abstract class LocationServiceBase : ILocationService
{
    protected readonly ManagerContext _db;

    protected LocationServiceBase(ManagerContext db)
    {
        _db = db;
    }

    public string GetUnknownLocationName() => LocationRequests.UnknownLocationName;

    /// <summary>
    /// Looks the location up by exact name and, if it is absent, adds and saves a new one so later
    /// calls find it.
    /// </summary>
    public async Task<Location> GetUnknownLocationAsync()
    {
        Location? location = await _db.Locations
            .FirstOrDefaultAsync(l => l.Name == LocationRequests.UnknownLocationName)
            .ConfigureAwait(false);

        if (location is null)
        {
            location = NewUnknownLocation();
            _db.Locations.Add(location);
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return location;
    }

    /// <summary>
    /// Synchronous twin of the async lookup. FirstOrDefault on the int projection gives 0 when no
    /// row matches, and 0 is taken to mean the location is missing.
    /// </summary>
    public int GetUnknownLocationId()
    {
        int id = _db.Locations
            .Where(l => l.Name == LocationRequests.UnknownLocationName)
            .Select(l => l.Id)
            .FirstOrDefault();

        if (id == 0)
        {
            Location location = NewUnknownLocation();
            _db.Locations.Add(location);
            _db.SaveChanges();
            id = location.Id;
        }

        return id;
    }

    public async Task<int> GetUnknownLocationIdAsync() =>
        (await GetUnknownLocationAsync().ConfigureAwait(false)).Id;

    /// <summary>
    /// Only the names and timestamps are set; every other field keeps its default.
    /// </summary>
    private static Location NewUnknownLocation()
    {
        DateTime now = DateTime.UtcNow;
        return new Location
        {
            Name = LocationRequests.UnknownLocationName,
            DisplayName = LocationRequests.UnknownLocationName,
            LastUpdated = now,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };
    }

    /// <summary>
    /// Creates a default location for each name that does not exist yet and returns the ids of all
    /// the names, existing or new. Blank names are skipped.
    /// </summary>
    public async Task<ErrorOr<IReadOnlyList<int>>> CreateStubsAsync(CreateStubLocations data)
    {
        // For example, ["A1", " ", "a1", "B2"] becomes ["A1", "B2"]: the blank name is dropped and
        // the case-insensitive Distinct keeps the first spelling.
        var names = data.LocationNames
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // A single UNKNOWN name, in any case, refuses the whole batch before anything is created.
        if (names.Any(n => n.Equals(LocationRequests.UnknownLocationName, StringComparison.OrdinalIgnoreCase)))
        {
            return Error.Conflict("General.Conflict", $"Can't create the {LocationRequests.UnknownLocationName} location as a stub.");
        }

        var existing = await _db.Locations
            .Where(l => names.Contains(l.Name))
            .ToListAsync()
            .ConfigureAwait(false);

        // Names that already exist are matched ignoring case, so no stub is added for them.
        var stubs = names
            .Where(n => !existing.Any(l => l.Name.Equals(n, StringComparison.OrdinalIgnoreCase)))
            .Select(n =>
            {
                var location = new Location();
                // A bare ImportLocation with default Links gives a stub whose DisplayName is its
                // name. It has no facility or zones and takes the request defaults, such as
                // AllowMultipleLots set to true.
                LocationRequests.Apply(new ImportLocation { Name = n }, default, location);
                return location;
            })
            .ToList();

        _db.Locations.AddRange(stubs);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Ids come back with existing locations first and new ones after, not in the order of the
        // input names.
        return existing.Concat(stubs).Select(l => l.Id).ToList();
    }

    /// <summary>
    /// Each row is checked and saved on its own: a row naming an existing location updates it,
    /// otherwise it creates one.
    /// </summary>
    public async Task<IReadOnlyList<ErrorOr<int>>> ImportAsync(IReadOnlyList<ImportLocation> data)
    {
        // Rows run one after another and each is saved before the next starts, so a later row with
        // the same name updates the location an earlier row created. A failing row adds its error
        // and the loop carries on; results line up with data by index.
        var results = new List<ErrorOr<int>>(data.Count);
        foreach (ImportLocation row in data)
        {
            results.Add(await ImportRowAsync(row).ConfigureAwait(false));
        }

        return results;
    }

    private async Task<ErrorOr<int>> ImportRowAsync(ImportLocation row)
    {
        if (string.IsNullOrWhiteSpace(row.Name))
        {
            return Error.Validation("General.Validation", "Location name can't be blank.");
        }

        if (row.Name.Equals(LocationRequests.UnknownLocationName, StringComparison.OrdinalIgnoreCase))
        {
            return Error.Conflict("General.Conflict", $"Can't import the {LocationRequests.UnknownLocationName} location.");
        }

        // Links are resolved before the location is loaded, so a bad facility or zone name stops
        // the row without touching any entity.
        var links = await LocationRequests.ResolveNamesAsync(_db, row.FacilityName, row.Zone, row.PutawayZone).ConfigureAwait(false);
        if (links.IsError)
        {
            return links.Errors;
        }

        Location? location = await _db.Locations
            .FirstOrDefaultAsync(l => l.Name == row.Name)
            .ConfigureAwait(false);

        // The new location is added before Apply runs, so Apply sees Id 0 and sets
        // CreatedDateTime.
        if (location is null)
        {
            location = new Location();
            _db.Locations.Add(location);
        }

        LocationRequests.Apply(row, links.Value, location);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return location.Id;
    }

    /// <summary>
    /// Refused for the unknown location and for a location that still holds inventory or is an
    /// item's home, dedicated or preferred putaway location.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(int locationId)
    {
        Location? location = await _db.Locations
            .FirstOrDefaultAsync(l => l.Id == locationId)
            .ConfigureAwait(false);

        if (location is null)
        {
            return Error.NotFound("General.NotFound", "Could not find location.");
        }

        if (location.Name == LocationRequests.UnknownLocationName)
        {
            return Error.Conflict("General.Conflict", $"Can't delete the {LocationRequests.UnknownLocationName} location.");
        }

        // Any inventory row blocks the delete, whatever its quantity.
        if (await _db.Inventories.AnyAsync(i => i.LocationId == locationId).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "Cannot delete location with inventory.");
        }

        // An item holds the location if it is the item's home location, its preferred putaway
        // location or one of its dedicated locations.
        bool assignedToItems = await _db.ItemMasters
            .AnyAsync(i => i.HomeLocationId == locationId
                        || i.PreferredPutawayLocationId == locationId
                        || i.DedicatedLocations.Any(l => l.Id == locationId))
            .ConfigureAwait(false);

        if (assignedToItems)
        {
            return Error.Conflict("General.Conflict", "Cannot delete location assigned to items.");
        }

        _db.Locations.Remove(location);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Empty means no inventory rows at all; the unknown location is never returned.
    /// </summary>
    public async Task<List<Location>> GetEmptyLocationsAsync(
        LocationType? LocationType,
        Guid? FacilityId,
        int? Zone,
        int? Row,
        int? Bay,
        int? Tier)
    {
        var query = _db.Locations
            .AsNoTracking()
            .Where(l => !l.Inventories.Any() && l.Name != LocationRequests.UnknownLocationName);

        // Each filter that is given narrows the query further, and null filters are skipped. For
        // example, Zone 4 and Row 2 return only empty locations in zone 4 and row 2.
        if (LocationType is { } type) query = query.Where(l => l.LocType == type);
        if (FacilityId is { } facilityId) query = query.Where(l => l.FacilityId == facilityId);
        if (Zone is { } zoneId) query = query.Where(l => l.ZoneId == zoneId);
        if (Row is { } row) query = query.Where(l => l.Row == row);
        if (Bay is { } bay) query = query.Where(l => l.Bay == bay);
        if (Tier is { } tier) query = query.Where(l => l.Tier == tier);

        // Sorted by putaway sequence, with ties broken by name.
        return await query
            .OrderBy(l => l.PutawaySequence)
            .ThenBy(l => l.Name)
            .ToListAsync()
            .ConfigureAwait(false);
    }
}
