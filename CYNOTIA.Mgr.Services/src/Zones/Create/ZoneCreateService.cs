/*
 * Creates zones from one or many requests, with the facility given by id or by name. Each entry
 * point first checks the request's own fields, then that the facilities exist, and then hands the
 * zones with their resolved facility ids to ProcessCreateAsync. That method checks names against
 * stored zones and checks category ids, adds every zone only when all pass, and saves once. Single
 * calls report errors without a batch index, and list calls tag each error with the item's
 * position.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Tags;
using CYNOTIA.Mgr.Services.Zones.Core;
using CYNOTIA.Mgr.Services.Zones.Core.Models;
using CYNOTIA.Mgr.Services.Zones.Create.Models;

namespace CYNOTIA.Mgr.Services.Zones.Create;

/// <summary>
/// Default implementation of IZoneCreateService. Zone names are unique within a facility. The
/// list overloads report every failing item, with its position in the request as the batch index,
/// and save nothing unless all items pass.
/// </summary>
public class ZoneCreateService(ManagerContext db, ITagService tagService) : ZoneServiceBase(db), IZoneCreateService
{
    /// <summary>
    /// This service resolves each zone's tag names and attaches them before the zones are saved.
    /// </summary>
    private readonly ITagService _tagService = tagService;

    public async Task<ErrorOr<int>> CreateAsync(CreateZoneWithIds data)
    {
        // The base validators return an error or null. The first error found is returned alone.
        if (ValidateName(data.Name) is { } nameError)
        {
            return nameError;
        }

        if (ValidateFacilityId(data.FacilityId) is { } facilityError)
        {
            return facilityError;
        }

        // The facility lookup returns the ids it found, so an empty result means the facility does
        // not exist.
        var found = await LookupFacilitiesByIdAsync([data.FacilityId]).ConfigureAwait(false);
        if (found.Count == 0)
        {
            return ZoneErrors.FacilityNotFound(data.FacilityId);
        }

        // batch is false, so errors carry no index. First turns the one-element id list into a
        // single id.
        return First(await ProcessCreateAsync([(data, data.FacilityId)], batch: false).ConfigureAwait(false));
    }

    public async Task<ErrorOr<int>> CreateAsync(CreateZoneWithNames data)
    {
        if (ValidateName(data.Name) is { } nameError)
        {
            return nameError;
        }

        if (ValidateFacilityName(data.FacilityName) is { } facilityNameError)
        {
            return facilityNameError;
        }

        // Errors from name resolution, such as an unknown facility, are returned as they are.
        var facilityResult = await ResolveFacilityIdAsync(data.FacilityName).ConfigureAwait(false);
        if (facilityResult.IsError)
        {
            return facilityResult.Errors;
        }

        return First(await ProcessCreateAsync([(data, facilityResult.Value)], batch: false).ConfigureAwait(false));
    }

    public async Task<ErrorOr<IReadOnlyList<int>>> CreateAsync(IReadOnlyList<CreateZoneWithIds> data)
    {
        // An empty list is refused before any lookup.
        if (data.Count == 0)
        {
            return ZoneErrors.EmptyBatch;
        }

        var errors = new List<Error>();
        // Duplicate facility and name pairs are found within the request. The first occurrence
        // passes and later ones are flagged with their own index. Because of the else-if chain,
        // each item gets at most one error here.
        var seen = new HashSet<(Guid, string)>();
        for (var i = 0; i < data.Count; i++)
        {
            if (string.IsNullOrWhiteSpace(data[i].Name))
            {
                errors.Add(ZoneErrors.NameRequired(i, nameof(CreateZoneBase.Name)));
            }
            else if (data[i].FacilityId == Guid.Empty)
            {
                errors.Add(ZoneErrors.FacilityRequired(i, nameof(CreateZoneWithIds.FacilityId)));
            }
            else if (!seen.Add((data[i].FacilityId, data[i].Name)))
            {
                errors.Add(ZoneErrors.DuplicateNamesInBatch(data[i].Name, data[i].FacilityId, i, nameof(CreateZoneBase.Name)));
            }
        }

        // All shape errors come back together, before any database query.
        if (errors.Count > 0)
        {
            return errors;
        }

        var facilityIds = data.Select(d => d.FacilityId).Distinct().ToArray();
        var found = await LookupFacilitiesByIdAsync(facilityIds).ConfigureAwait(false);
        // Every unknown facility is listed in one error, without a batch index.
        var missing = facilityIds.Where(id => !found.Contains(id)).ToArray();
        if (missing.Length > 0)
        {
            return ZoneErrors.FacilitiesNotFound(missing);
        }

        // Each item is cast to the base type to fit the shared tuple list.
        return await ProcessCreateAsync(data.Select(d => ((CreateZoneBase)d, d.FacilityId)).ToList(), batch: true).ConfigureAwait(false);
    }

    public async Task<ErrorOr<IReadOnlyList<int>>> CreateAsync(IReadOnlyList<CreateZoneWithNames> data)
    {
        if (data.Count == 0)
        {
            return ZoneErrors.EmptyBatch;
        }

        var errors = new List<Error>();
        var seen = new HashSet<(string, string)>();
        for (var i = 0; i < data.Count; i++)
        {
            if (string.IsNullOrWhiteSpace(data[i].Name))
            {
                errors.Add(ZoneErrors.NameRequired(i, nameof(CreateZoneBase.Name)));
            }
            else if (string.IsNullOrWhiteSpace(data[i].FacilityName))
            {
                errors.Add(ZoneErrors.FacilityNameRequired(i, nameof(CreateZoneWithNames.FacilityName)));
            }
            else if (!seen.Add((data[i].FacilityName, data[i].Name)))
            {
                errors.Add(ZoneErrors.DuplicateNamesInBatch(data[i].Name, data[i].FacilityName, i, nameof(CreateZoneBase.Name)));
            }
        }

        if (errors.Count > 0)
        {
            return errors;
        }

        // The names are resolved into a dictionary keyed by facility name, which the indexer below
        // relies on for every item.
        var facilities = await ResolveFacilityIdsAsync(data.Select(d => d.FacilityName).ToArray()).ConfigureAwait(false);
        if (facilities.IsError)
        {
            return facilities.Errors;
        }

        return await ProcessCreateAsync(data.Select(d => ((CreateZoneBase)d, facilities.Value[d.FacilityName])).ToList(), batch: true).ConfigureAwait(false);
    }

    private static ErrorOr<int> First(ErrorOr<IReadOnlyList<int>> result) =>
        result.IsError ? result.Errors : result.Value[0];

    /// <summary>
    /// Runs once the facilities are known to exist: checks names against stored zones and the
    /// category ids, then adds all zones and saves once, so the ids come back in request order.
    /// </summary>
    private async Task<ErrorOr<IReadOnlyList<int>>> ProcessCreateAsync(
        IReadOnlyList<(CreateZoneBase Data, Guid FacilityId)> items,
        bool batch)
    {
        // The cast to Guid? matches the zone's nullable FacilityId so Contains can be translated.
        // Facilities and names are filtered separately, so the query can return cross pairs. For
        // example, a request for F1/A and F2/B may bring back F2/A. The exact-pair HashSet lookup
        // below ignores such rows.
        var facilityIds = items.Select(x => (Guid?)x.FacilityId).Distinct().ToArray();
        var names = items.Select(x => x.Data.Name).Distinct().ToArray();
        var taken = (await _db.Zones
            .AsNoTracking()
            .Where(z => facilityIds.Contains(z.FacilityId) && names.Contains(z.Name))
            .Select(z => new { z.FacilityId, z.Name })
            .ToListAsync()
            .ConfigureAwait(false))
            .Select(z => (z.FacilityId, z.Name))
            .ToHashSet();

        var categoryIds = items.SelectMany(x => x.Data.CategoryIds).Distinct().ToArray();
        // Categories are loaded tracked so the same entity instances can be attached to the new
        // zones.
        var categories = await _db.ZoneCategories
            .Where(c => categoryIds.Contains(c.Id))
            .ToDictionaryAsync(c => c.Id)
            .ConfigureAwait(false);

        var errors = new List<Error>();
        for (var i = 0; i < items.Count; i++)
        {
            // Single calls pass no index or field name, so their errors stay unindexed.
            int? index = batch ? i : null;
            var (data, facilityId) = items[i];

            if (taken.Contains((facilityId, data.Name)))
            {
                errors.Add(ZoneErrors.DuplicateName(data.Name, index, batch ? nameof(CreateZoneBase.Name) : null));
            }

            // Each unknown category id adds its own error, and an item can collect several.
            foreach (Guid categoryId in data.CategoryIds.Where(id => !categories.ContainsKey(id)))
            {
                errors.Add(ZoneErrors.CategoryNotFound(categoryId, index, batch ? nameof(CreateZoneBase.CategoryIds) : null));
            }
        }

        if (errors.Count > 0)
        {
            return errors;
        }

        // Every zone in the call gets the same created and updated time.
        DateTime now = DateTime.UtcNow;
        var zones = new List<Zone>(items.Count);
        foreach (var (data, facilityId) in items)
        {
            var zone = new Zone
            {
                Name = data.Name,
                Sequence = data.Sequence,
                EnableReplenishment = data.EnableReplenishment,
                FullOrderZone = data.FullOrderZone,
                FacilityId = facilityId,
                Categories = data.CategoryIds.Distinct().Select(id => categories[id]).ToList(),
                CreatedDateTime = now,
                UpdatedDateTime = now,
            };
#pragma warning disable CS0612 // Type is obsolete but still stored as the caller sends it.
            // The obsolete Type is still copied from the request.
            zone.Type = data.Type;
#pragma warning restore CS0612

            // Tags are resolved one zone at a time, because each await finishes before the next
            // zone is built.
            await _tagService.ResolveAndAttachAsync(zone.Tags, data.Tags, "API").ConfigureAwait(false);
            zones.Add(zone);
        }

        _db.Zones.AddRange(zones);
        // SaveChanges assigns the ids. The zones list was built in request order, so the returned
        // ids line up with the request items.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return zones.Select(z => z.Id).ToList();
    }
}
