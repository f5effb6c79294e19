/*
 * Changes an existing location in one of two ways: a full update, with the facility and zones
 * given by id or by name, or a patch driven by a set of provided field names. A full update loads
 * the location, resolves its links and passes through ProcessUpdateAsync, which guards UNKNOWN,
 * checks the name and rewrites every field with LocationRequests.Apply. A patch checks the name
 * only when it changes, and copies fields through PatchApplier.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Locations.Models;
using CYNOTIA.Mgr.Services.Locations.Update.Models;

namespace CYNOTIA.Mgr.Services.Locations;

/// <summary>
/// Default implementation of ILocationUpdateService. A full update overwrites every field, so a
/// null facility or zone clears that link; a patch changes only the provided fields.
/// </summary>
public class LocationUpdateService(ManagerContext db) : ILocationUpdateService
{
    private readonly ManagerContext _db = db;

    public async Task<ErrorOr<Success>> UpdateAsync(int locationId, UpdateLocationWithIds data)
    {
        Location? location = await _db.Locations.FirstOrDefaultAsync(l => l.Id == locationId).ConfigureAwait(false);
        if (location is null)
        {
            return Error.NotFound("General.NotFound", "Could not find location.");
        }

        // Each id only has to exist; a null id clears that link when Apply runs.
        var links = await LocationRequests.CheckIdsAsync(_db, data.FacilityId, data.ZoneId, data.PutawayZoneId).ConfigureAwait(false);
        if (links.IsError)
        {
            return links.Errors;
        }

        return await ProcessUpdateAsync(location, data, links.Value).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> UpdateAsync(string locationName, UpdateLocationWithNames data)
    {
        // The location is found by its current name; data.Name may give it a new one.
        Location? location = await _db.Locations.FirstOrDefaultAsync(l => l.Name == locationName).ConfigureAwait(false);
        if (location is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find location '{locationName}'.");
        }

        var links = await LocationRequests.ResolveNamesAsync(_db, data.FacilityName, data.ZoneName, data.PutawayZoneName).ConfigureAwait(false);
        if (links.IsError)
        {
            return links.Errors;
        }

        return await ProcessUpdateAsync(location, data, links.Value).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> PatchAsync(string locationName, PatchLocation data, HashSet<string> providedFields)
    {
        // An empty set would change nothing, so it is refused as the facility patch does.
        if (providedFields.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");
        }

        Location? location = await _db.Locations.FirstOrDefaultAsync(l => l.Name == locationName).ConfigureAwait(false);
        if (location is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find location '{locationName}'.");
        }

        // UNKNOWN can't be patched, so neither its name nor its settings can change.
        if (location.Name == LocationRequests.UnknownLocationName)
        {
            return Error.Conflict("General.Conflict", $"Can't change the {LocationRequests.UnknownLocationName} location.");
        }

        // The name is checked only when it is listed and differs from the current one; a blank new
        // name is refused by ValidateNameAsync.
        if (providedFields.Contains(nameof(PatchLocation.Name)) && location.Name != data.Name)
        {
            var nameResult = await LocationRequests.ValidateNameAsync(_db, data.Name, location.Id).ConfigureAwait(false);
            if (nameResult.IsError)
            {
                return nameResult.Errors;
            }
        }

        // Only fields in providedFields that LocationPatchConfiguration allows are copied.
        var patchResult = PatchApplier.Apply(data, location, providedFields);
        if (patchResult.IsError)
        {
            return patchResult.Errors;
        }

        // Timestamps are set and the context is saved only when Apply returns true; otherwise the
        // call succeeds without writing anything.
        if (patchResult.Value)
        {
            location.LastUpdated = location.UpdatedDateTime = DateTime.UtcNow;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }

    /// <summary>
    /// Both full updates use this. The UNKNOWN check comes after the links are resolved, so a bad
    /// link is reported before the UNKNOWN conflict. The name is always validated with this
    /// location excluded, so sending the current name again passes.
    /// </summary>
    private async Task<ErrorOr<Success>> ProcessUpdateAsync(Location location, AddOrUpdateLocationBase data, LocationRequests.Links links)
    {
        if (location.Name == LocationRequests.UnknownLocationName)
        {
            return Error.Conflict("General.Conflict", $"Can't change the {LocationRequests.UnknownLocationName} location.");
        }

        var nameResult = await LocationRequests.ValidateNameAsync(_db, data.Name, location.Id).ConfigureAwait(false);
        if (nameResult.IsError)
        {
            return nameResult.Errors;
        }

        // Apply overwrites every field, so any field the request leaves out is reset to the
        // request's default.
        LocationRequests.Apply(data, links, location);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
