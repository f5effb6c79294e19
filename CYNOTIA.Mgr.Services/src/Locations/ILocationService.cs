/*
 * Declares location services: access to the unknown location, stub creation, import, deletion, and
 * a search for empty locations that takes optional filters.
 */
using ErrorOr;

using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Locations.Models;

namespace CYNOTIA.Mgr.Services.Locations;

public interface ILocationService
{
    /// <summary>
    /// The unknown location is exposed by name, as an entity, and by id, with the id offered in
    /// both synchronous and asynchronous forms.
    /// </summary>
    string GetUnknownLocationName();
    Task<Location> GetUnknownLocationAsync();

    int GetUnknownLocationId();
    Task<int> GetUnknownLocationIdAsync();

    Task<ErrorOr<IReadOnlyList<int>>> CreateStubsAsync(CreateStubLocations data);

    /// <summary>
    /// The outer result is a plain list of ErrorOr&lt;int&gt;, not an ErrorOr, so failures are
    /// reported per imported entry.
    /// </summary>
    Task<IReadOnlyList<ErrorOr<int>>> ImportAsync(IReadOnlyList<ImportLocation> data);

    Task<ErrorOr<Success>> DeleteAsync(int locationId);


    Task<List<Location>> GetEmptyLocationsAsync(
        LocationType? LocationType,
        Guid? FacilityId,
        int? Zone,
        int? Row,
        int? Bay,
        int? Tier);
}
