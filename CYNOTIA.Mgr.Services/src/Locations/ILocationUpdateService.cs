/*
 * Declares location updates: a full update by id or by name, and a patch by name that takes a set
 * of field-name strings.
 */
using ErrorOr;

using CYNOTIA.Mgr.Services.Locations.Models;
using CYNOTIA.Mgr.Services.Locations.Update.Models;

namespace CYNOTIA.Mgr.Services.Locations;

public interface ILocationUpdateService
{
    Task<ErrorOr<Success>> UpdateAsync(int locationId, UpdateLocationWithIds data);
    Task<ErrorOr<Success>> UpdateAsync(string locationName, UpdateLocationWithNames data);

    Task<ErrorOr<Success>> PatchAsync(string locationName, PatchLocation data, HashSet<string> providedFields);
}
