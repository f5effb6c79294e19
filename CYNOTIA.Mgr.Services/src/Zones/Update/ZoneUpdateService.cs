/*
 * Updates zones, either fully overwriting each zone or patching chosen fields of one zone. Full
 * updates find the zone by id or by name within a facility. They check request fields, zone and
 * facility existence, and then call ProcessUpdateAsync, which checks the new names against other
 * stored zones and checks category ids before overwriting tracked entities and saving once.
 * PatchAsync loads one zone, checks a changed name for clashes, and lets PatchApplier copy only
 * the provided fields.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Tags;
using CYNOTIA.Mgr.Services.Zones.Core;
using CYNOTIA.Mgr.Services.Zones.Core.Models;
using CYNOTIA.Mgr.Services.Zones.Update.Models;

namespace CYNOTIA.Mgr.Services.Zones.Update;

/// <summary>
/// Default implementation of IZoneUpdateService. A full update overwrites every field, including
/// the category and tag sets; the list overloads save nothing unless every item passes.
/// </summary>
public class ZoneUpdateService(ManagerContext db, ITagService tagService) : ZoneServiceBase(db), IZoneUpdateService
{
    /// <summary>
    /// This service replaces each zone's attached tags with the requested set during a full update.
    /// </summary>
    private readonly ITagService _tagService = tagService;

    public async Task<ErrorOr<Success>> UpdateAsync(int id, UpdateZoneWithIds data)
    {
        if (ValidateName(data.Name) is { } nameError)
        {
            return nameError;
        }

        if (ValidateFacilityId(data.FacilityId) is { } facilityError)
        {
            return facilityError;
        }

        // The zone is loaded tracked, with its categories and tags, so ProcessUpdateAsync can
        // replace them.
        var zones = await LoadZonesAsync(z => z.Id == id).ConfigureAwait(false);
        if (zones.Count == 0)
        {
            return ZoneErrors.NotFoundById(id);
        }

        if ((await LookupFacilitiesByIdAsync([data.FacilityId]).ConfigureAwait(false)).Count == 0)
        {
            return ZoneErrors.FacilityNotFound(data.FacilityId);
        }

        // The target facility id comes from the request, so this call can move the zone to another
        // facility.
        return await ProcessUpdateAsync([(zones[0], data, data.FacilityId)], batch: false).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> UpdateAsync(string zoneName, string facilityName, UpdateZoneWithNames data)
    {
        // The arguments locate the current zone, and data holds its new values. Only the first
        // failing name is reported.
        if ((ValidateName(zoneName) ?? ValidateName(data.Name)) is { } nameError)
        {
            return nameError;
        }

        if ((ValidateFacilityName(facilityName) ?? ValidateFacilityName(data.FacilityName)) is { } facilityNameError)
        {
            return facilityNameError;
        }

        var currentFacility = await ResolveFacilityIdAsync(facilityName).ConfigureAwait(false);
        if (currentFacility.IsError)
        {
            return currentFacility.Errors;
        }

        var zones = await LoadZonesAsync(z => z.Name == zoneName && z.FacilityId == currentFacility.Value).ConfigureAwait(false);
        if (zones.Count == 0)
        {
            return ZoneErrors.NotFoundByName(zoneName, facilityName);
        }

        // When the facility name is unchanged, the current resolution is reused. Otherwise the
        // target is resolved so the zone can move.
        var targetFacility = data.FacilityName == facilityName
            ? currentFacility
            : await ResolveFacilityIdAsync(data.FacilityName).ConfigureAwait(false);
        if (targetFacility.IsError)
        {
            return targetFacility.Errors;
        }

        return await ProcessUpdateAsync([(zones[0], data, targetFacility.Value)], batch: false).ConfigureAwait(false);
    }

    /// <summary>
    /// Each item names its zone by Id.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(IReadOnlyList<UpdateZoneWithIds> data)
    {
        if (data.Count == 0)
        {
            return ZoneErrors.EmptyBatch;
        }

        var errors = new List<Error>();
        // Duplicate checks are made on the new facility and name pairs within the request.
        var seen = new HashSet<(Guid, string)>();
        for (var i = 0; i < data.Count; i++)
        {
            if (string.IsNullOrWhiteSpace(data[i].Name))
            {
                errors.Add(ZoneErrors.NameRequired(i, nameof(UpdateZoneBase.Name)));
            }
            else if (data[i].FacilityId == Guid.Empty)
            {
                errors.Add(ZoneErrors.FacilityRequired(i, nameof(UpdateZoneWithIds.FacilityId)));
            }
            else if (!seen.Add((data[i].FacilityId, data[i].Name)))
            {
                errors.Add(ZoneErrors.DuplicateNamesInBatch(data[i].Name, data[i].FacilityId, i, nameof(UpdateZoneBase.Name)));
            }
        }

        if (errors.Count > 0)
        {
            return errors;
        }

        var ids = data.Select(d => d.Id).Distinct().ToArray();
        // All referenced zones are loaded tracked in one query and keyed by id for the checks and
        // updates below.
        var zones = (await LoadZonesAsync(z => ids.Contains(z.Id)).ConfigureAwait(false)).ToDictionary(z => z.Id);
        // Each unknown id is reported with its item index.
        for (var i = 0; i < data.Count; i++)
        {
            if (!zones.ContainsKey(data[i].Id))
            {
                errors.Add(ZoneErrors.NotFoundById(data[i].Id, i, nameof(UpdateZoneWithIds.Id)));
            }
        }

        // Missing zones are returned before the facility lookup runs.
        if (errors.Count > 0)
        {
            return errors;
        }

        var facilityIds = data.Select(d => d.FacilityId).Distinct().ToArray();
        var found = await LookupFacilitiesByIdAsync(facilityIds).ConfigureAwait(false);
        var missing = facilityIds.Where(id => !found.Contains(id)).ToArray();
        if (missing.Length > 0)
        {
            return ZoneErrors.FacilitiesNotFound(missing);
        }

        return await ProcessUpdateAsync(
            data.Select(d => (zones[d.Id], (UpdateZoneBase)d, d.FacilityId)).ToList(),
            batch: true).ConfigureAwait(false);
    }

    /// <summary>
    /// Each item names its zone by Name within FacilityName, so this overload changes every field
    /// but the name and the facility.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(IReadOnlyList<UpdateZoneWithNames> data)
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
                errors.Add(ZoneErrors.NameRequired(i, nameof(UpdateZoneBase.Name)));
            }
            else if (string.IsNullOrWhiteSpace(data[i].FacilityName))
            {
                errors.Add(ZoneErrors.FacilityNameRequired(i, nameof(UpdateZoneWithNames.FacilityName)));
            }
            else if (!seen.Add((data[i].FacilityName, data[i].Name)))
            {
                errors.Add(ZoneErrors.DuplicateNamesInBatch(data[i].Name, data[i].FacilityName, i, nameof(UpdateZoneBase.Name)));
            }
        }

        if (errors.Count > 0)
        {
            return errors;
        }

        var facilities = await ResolveFacilityIdsAsync(data.Select(d => d.FacilityName).ToArray()).ConfigureAwait(false);
        if (facilities.IsError)
        {
            return facilities.Errors;
        }

        // The facility ids come from the resolved dictionary and feed the zone query.
        var facilityIds = facilities.Value.Values.Select(id => (Guid?)id).ToArray();
        var names = data.Select(d => d.Name).Distinct().ToArray();
        // Facilities and names are filtered separately, and the lookup keyed by exact facility and
        // name pair picks out the right zone.
        var zones = (await LoadZonesAsync(z => facilityIds.Contains(z.FacilityId) && names.Contains(z.Name)).ConfigureAwait(false))
            .ToLookup(z => (z.FacilityId, z.Name));

        var items = new List<(Zone, UpdateZoneBase, Guid)>(data.Count);
        for (var i = 0; i < data.Count; i++)
        {
            Guid facilityId = facilities.Value[data[i].FacilityName];
            Zone? zone = zones[(facilityId, data[i].Name)].FirstOrDefault();
            if (zone is null)
            {
                errors.Add(ZoneErrors.NotFoundByName(data[i].Name, data[i].FacilityName, i, nameof(UpdateZoneBase.Name)));
            }
            else
            {
                // An item's own Name and facility locate the zone, so writing them back leaves the
                // name and facility unchanged.
                items.Add((zone, data[i], facilityId));
            }
        }

        if (errors.Count > 0)
        {
            return errors;
        }

        return await ProcessUpdateAsync(items, batch: true).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> PatchAsync(string zoneName, string facilityName, PatchZone data, HashSet<string> providedFields)
    {
        // An empty set would change nothing, so it is refused as the facility patch does.
        if (providedFields.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");
        }

        // This validates the name used to find the zone. The new name is checked later, and only
        // if it changes.
        if (ValidateName(zoneName) is { } nameError)
        {
            return nameError;
        }

        if (ValidateFacilityName(facilityName) is { } facilityNameError)
        {
            return facilityNameError;
        }

        var facilityResult = await ResolveFacilityIdAsync(facilityName).ConfigureAwait(false);
        if (facilityResult.IsError)
        {
            return facilityResult.Errors;
        }

        // The zone is loaded tracked but without categories or tags, since only scalar fields are
        // patched.
        Zone? zone = await _db.Zones
            .FirstOrDefaultAsync(z => z.Name == zoneName && z.FacilityId == facilityResult.Value)
            .ConfigureAwait(false);
        if (zone is null)
        {
            return ZoneErrors.NotFoundByName(zoneName, facilityName);
        }

        // The clash check runs only when a name is provided and differs. Keeping the same name
        // would otherwise match the zone itself.
        if (providedFields.Contains(nameof(PatchZone.Name)) && zone.Name != data.Name)
        {
            if (ValidateName(data.Name) is { } newNameError)
            {
                return newNameError;
            }

            if (await _db.Zones.AnyAsync(z => z.Name == data.Name && z.FacilityId == zone.FacilityId).ConfigureAwait(false))
            {
                return ZoneErrors.DuplicateName(data.Name);
            }
        }

        // Only fields in providedFields that ZonePatchConfiguration allows are copied.
        var patchResult = PatchApplier.Apply(data, zone, providedFields);
        // Errors from the applier are returned, and nothing is saved.
        if (patchResult.IsError)
        {
            return patchResult.Errors;
        }

        // The update time is bumped and the change saved only when the applier reports a change. A
        // patch that changes nothing writes nothing.
        if (patchResult.Value)
        {
            zone.UpdatedDateTime = DateTime.UtcNow;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }

    /// <summary>
    /// Zones are loaded tracked, with categories and tags, for full updates.
    /// </summary>
    private Task<List<Zone>> LoadZonesAsync(System.Linq.Expressions.Expression<Func<Zone, bool>> predicate) =>
        _db.Zones
            .Include(z => z.Categories)
            .Include(z => z.Tags)
            .Where(predicate)
            .ToListAsync();

    /// <summary>
    /// Checks the new names against other stored zones of the target facility and the category
    /// ids, then overwrites every field and saves once.
    /// </summary>
    private async Task<ErrorOr<Success>> ProcessUpdateAsync(
        IReadOnlyList<(Zone Zone, UpdateZoneBase Data, Guid FacilityId)> items,
        bool batch)
    {
        var facilityIds = items.Select(x => (Guid?)x.FacilityId).Distinct().ToArray();
        var names = items.Select(x => x.Data.Name).Distinct().ToArray();
        // This fetches stored zones that share a target facility and a new name. Ids are kept so
        // each item can skip its own zone.
        var others = await _db.Zones
            .AsNoTracking()
            .Where(z => facilityIds.Contains(z.FacilityId) && names.Contains(z.Name))
            .Select(z => new { z.Id, z.FacilityId, z.Name })
            .ToListAsync()
            .ConfigureAwait(false);

        var categoryIds = items.SelectMany(x => x.Data.CategoryIds).Distinct().ToArray();
        // Categories are loaded tracked so they can be assigned to the zones' category
        // collections.
        var categories = await _db.ZoneCategories
            .Where(c => categoryIds.Contains(c.Id))
            .ToDictionaryAsync(c => c.Id)
            .ConfigureAwait(false);

        var errors = new List<Error>();
        for (var i = 0; i < items.Count; i++)
        {
            int? index = batch ? i : null;
            var (zone, data, facilityId) = items[i];

            // Example: zone 7 named A in F1 keeping the name A finds only itself and passes. A
            // batch that swaps two zones' names is refused, because each new name still belongs to
            // the other stored zone.
            if (others.Any(o => o.Id != zone.Id && o.FacilityId == facilityId && o.Name == data.Name))
            {
                errors.Add(ZoneErrors.DuplicateName(data.Name, index, batch ? nameof(UpdateZoneBase.Name) : null));
            }

            foreach (Guid categoryId in data.CategoryIds.Where(id => !categories.ContainsKey(id)))
            {
                errors.Add(ZoneErrors.CategoryNotFound(categoryId, index, batch ? nameof(UpdateZoneBase.CategoryIds) : null));
            }
        }

        if (errors.Count > 0)
        {
            return errors;
        }

        DateTime now = DateTime.UtcNow;
        foreach (var (zone, data, facilityId) in items)
        {
            zone.Name = data.Name;
            zone.Sequence = data.Sequence;
            zone.EnableReplenishment = data.EnableReplenishment;
            zone.FullOrderZone = data.FullOrderZone;
            zone.FacilityId = facilityId;
            // The category set is replaced outright. An empty CategoryIds list clears all the
            // zone's categories, and duplicate ids are collapsed.
            zone.Categories = data.CategoryIds.Distinct().Select(id => categories[id]).ToList();
            zone.UpdatedDateTime = now;

            // The tag set is replaced the same way, so omitted tags are removed.
            await _tagService.ReplaceAttachedTagsAsync(zone.Tags, data.Tags, "API").ConfigureAwait(false);
        }

        // Every zone is saved in one call, after all items have passed.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
