using ErrorOr;
using CYNOTIA.Mgr.Services.Zones.Update.Models;

namespace CYNOTIA.Mgr.Services.Zones.Update;

/// <summary>
/// Zones can be addressed either by id or by zone name plus facility name.
/// </summary>
public interface IZoneUpdateService
{
    /// <summary>
    /// Updates a zone by it's ID.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(int id, UpdateZoneWithIds data);
    
    /// <summary>
    /// Updates a zone by it's name and facility name.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(string zoneName, string facilityName, UpdateZoneWithNames data);
    
    /// <summary>
    /// Updates an array of zones by their IDs.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(IReadOnlyList<UpdateZoneWithIds> data);
    
    /// <summary>
    /// Updates an array of zones by their names and facility names.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(IReadOnlyList<UpdateZoneWithNames> data);

    /// <summary>
    /// Partially updates a zone by its name and facility name.
    /// </summary>
    /// <param name="providedFields">The list of fields that the user has provided in the request.</param>
    Task<ErrorOr<Success>> PatchAsync(string zoneName, string facilityName, PatchZone data, HashSet<string> providedFields);
}
