/*
 * Creates a location from a request that names its facility and zones either by id or by name.
 * Both paths check the name first, then turn the links into ids. They share ProcessCreateAsync,
 * which maps the request with LocationRequests.Apply and saves.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Locations.Create.Models;
using CYNOTIA.Mgr.Services.Locations.Models;

namespace CYNOTIA.Mgr.Services.Locations.Create;

/// <summary>
/// Default implementation of ILocationCreateService. Location names are unique across all
/// facilities; zones given by name are looked up within the location's facility.
/// </summary>
public class LocationCreateService(ManagerContext db) : ILocationCreateService
{
    private readonly ManagerContext _db = db;

    public async Task<ErrorOr<int>> CreateAsync(CreateLocationWithIds data)
    {
        // A null exceptId means every existing location takes part in the check, so any clash of
        // names is a conflict.
        var nameResult = await LocationRequests.ValidateNameAsync(_db, data.Name, null).ConfigureAwait(false);
        if (nameResult.IsError)
        {
            return nameResult.Errors;
        }

        // Each id only has to exist; a null passes and leaves that link empty.
        var links = await LocationRequests.CheckIdsAsync(_db, data.FacilityId, data.ZoneId, data.PutawayZoneId).ConfigureAwait(false);
        if (links.IsError)
        {
            return links.Errors;
        }

        return await ProcessCreateAsync(data, links.Value).ConfigureAwait(false);
    }

    public async Task<ErrorOr<int>> CreateAsync(CreateLocationWithNames data)
    {
        var nameResult = await LocationRequests.ValidateNameAsync(_db, data.Name, null).ConfigureAwait(false);
        if (nameResult.IsError)
        {
            return nameResult.Errors;
        }

        // Zone names need the facility name as well, because zones are looked up within that
        // facility.
        var links = await LocationRequests.ResolveNamesAsync(_db, data.FacilityName, data.ZoneName, data.PutawayZoneName).ConfigureAwait(false);
        if (links.IsError)
        {
            return links.Errors;
        }

        return await ProcessCreateAsync(data, links.Value).ConfigureAwait(false);
    }

    private async Task<ErrorOr<int>> ProcessCreateAsync(AddOrUpdateLocationBase data, LocationRequests.Links links)
    {
        var location = new Location();
        LocationRequests.Apply(data, links, location);

        _db.Locations.Add(location);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The id is read after SaveChangesAsync, once the new row has its key.
        return location.Id;
    }
}
