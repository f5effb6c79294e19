/*
 * Base for zone services that holds the ManagerContext and supplies blank-input checks and
 * facility lookups. The Validate helpers return null when the input passes and an Error otherwise,
 * so callers test for non-null. Facility names resolve to ids either one at a time, giving a
 * single error, or in bulk, where every unknown name goes into one FacilitiesNotFoundByName error.
 */
using ErrorOr;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Zones.Core.Models;

namespace CYNOTIA.Mgr.Services.Zones.Core;

public abstract class ZoneServiceBase
{
    protected readonly ManagerContext _db;

    protected ZoneServiceBase(ManagerContext db)
    {
        _db = db;
    }

    protected static Error? ValidateName(string name) =>
        string.IsNullOrWhiteSpace(name)
            ? ZoneErrors.NameRequired()
            : null;

    /// <summary>
    /// Only the empty Guid is rejected here; the lookup methods check separately whether the
    /// facility exists.
    /// </summary>
    protected static Error? ValidateFacilityId(Guid facilityId) =>
        facilityId == Guid.Empty
            ? ZoneErrors.FacilityRequired()
            : null;

    protected static Error? ValidateFacilityName(string facilityName) =>
        string.IsNullOrWhiteSpace(facilityName)
            ? ZoneErrors.FacilityNameRequired()
            : null;

    protected async Task<ErrorOr<Guid>> ResolveFacilityIdAsync(string facilityName)
    {
        // Because the query projects to Id, an unmatched name yields default(Guid) instead of
        // null, and the check below turns that into FacilityNotFoundByName.
        Guid facilityId = await _db.Facilities
            .AsNoTracking()
            .Where(f => f.Name == facilityName)
            .Select(f => f.Id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        return facilityId == Guid.Empty
            ? ZoneErrors.FacilityNotFoundByName(facilityName)
            : facilityId;
    }

    protected async Task<ErrorOr<Dictionary<string, Guid>>> ResolveFacilityIdsAsync(
        IReadOnlyCollection<string> facilityNames)
    {
        Dictionary<string, Guid> lookup = await LookupFacilitiesByNameAsync(facilityNames).ConfigureAwait(false);

        // Missing names are taken from the distinct input, so a repeated name is reported once:
        // [A, B, A] with only A stored reports just B.
        string[] distinctNames = facilityNames.Distinct().ToArray();
        string[] missing = distinctNames.Where(n => !lookup.ContainsKey(n)).ToArray();

        return missing.Length > 0
            ? ZoneErrors.FacilitiesNotFoundByName(missing)
            : lookup;
    }

    protected async Task<Dictionary<string, Guid>> LookupFacilitiesByNameAsync(
        IReadOnlyCollection<string> facilityNames)
    {
        // All the names are fetched in one query. The dictionary keys are the names as stored, and
        // ContainsKey matches them with ordinal comparison.
        var facilities = await _db.Facilities
            .AsNoTracking()
            .Where(f => facilityNames.Contains(f.Name))
            .Select(f => new { f.Name, f.Id })
            .ToListAsync()
            .ConfigureAwait(false);

        return facilities.ToDictionary(f => f.Name, f => f.Id);
    }

    protected async Task<HashSet<Guid>> LookupFacilitiesByIdAsync(
        IReadOnlyCollection<Guid> facilityIds)
    {
        // The result holds only the ids that matched a facility, so any requested id absent from
        // the set has no facility.
        Guid[] facilities = await _db.Facilities
            .AsNoTracking()
            .Where(f => facilityIds.Contains(f.Id))
            .Select(f => f.Id)
            .ToArrayAsync()
            .ConfigureAwait(false);

        return facilities.ToHashSet();
    }
}
