/*
 * Reads, creates, updates and deletes zone categories through ManagerContext, returning ErrorOr
 * results instead of throwing for expected failures. Reads run untracked. Writes validate the
 * request, check that no other category has the same name ignoring case, and resolve every
 * requested zone id to a Zone before saving. Deletion is refused while the category still has
 * allocation zone preferences.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZoneCategories.Models;

namespace CYNOTIA.Mgr.Services.ZoneCategories;

public class ZoneCategoryService : IZoneCategoryService
{
    private readonly ManagerContext _db;

    public ZoneCategoryService(ManagerContext db)
    {
        _db = db;
    }

    #region Reads

    /// <summary>
    /// The lookup runs without tracking, so the returned entity is detached and edits made to it
    /// are not picked up by a later SaveChangesAsync on this context.
    /// </summary>
    public async Task<ErrorOr<ZoneCategory>> GetZoneCategoryAsync(Guid id)
    {
        ZoneCategory? zoneCategory = await _db.ZoneCategories
            .AsNoTracking()
            .FirstOrDefaultAsync(z => z.Id == id)
            .ConfigureAwait(false);

        return zoneCategory is null
            ? Error.NotFound(
                code: "General.NotFound",
                description: "Could not find zone category.")
            : zoneCategory;
    }

    public async Task<ErrorOr<ZoneCategory>> GetZoneCategoryAsync(string name)
    {
        // Blank or whitespace names are rejected before any query; the lookup then compares the
        // name as given, unlike the uppercase comparison used by the write methods.
        if (string.IsNullOrWhiteSpace(name))
        {
            return Error.Validation(
                code: "General.Validation",
                description: "Zone category name can't be blank.");
        }

        ZoneCategory? zoneCategory = await _db.ZoneCategories
            .AsNoTracking()
            .FirstOrDefaultAsync(z => z.Name == name)
            .ConfigureAwait(false);

        return zoneCategory is null
            ? Error.NotFound(
                code: "General.NotFound",
                description: $"Could not find zone category, '{name}'.")
            : zoneCategory;
    }

    #endregion Reads

    #region Writes

    public async Task<ErrorOr<Guid>> CreateAsync(
        AddOrUpdateZoneCategory data,
        string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return Error.Validation(
                code: "General.Validation",
                description: "Name can't be blank.");
        }

        // Both sides are uppercased inside the query, which makes the uniqueness check ignore
        // case, so 'Dock' conflicts with an existing 'DOCK'.
        bool exists = await _db.ZoneCategories
            .AnyAsync(z => z.Name.ToUpper() == data.Name.ToUpper())
            .ConfigureAwait(false);

        if (exists)
        {
            return Error.Conflict(
                code: "General.Conflict",
                description: "A Zone Category with the same name already exists.");
        }

        // The list stays empty when no ids are sent, which creates a category with no zones.
        List<Zone> zones = [];
        if (data.ZoneIds.Count > 0)
        {
            zones = await _db.Zones
                .Where(z => data.ZoneIds.Contains(z.Id))
                .ToListAsync()
                .ConfigureAwait(false);

            // Every id must match a zone. A repeated id also fails here: ZoneIds [3, 3] loads one
            // zone, and 1 != 2 gives NotFound.
            if (zones.Count != data.ZoneIds.Count)
            {
                return Error.NotFound(
                    code: "General.NotFound",
                    description: "One or more zones could not be found.");
            }
        }

        // A single timestamp sets both the created and updated times, so a new category starts
        // with the two equal.
        DateTime now = DateTime.UtcNow;

        var zoneCategory = new ZoneCategory
        {
            Name = data.Name,
            Description = data.Description,
            Zones = zones,
            UpdatedBy = updatedBy,
            UpdatedDateTime = now,
            CreatedDateTime = now
        };

        _db.ZoneCategories.Add(zoneCategory);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Id is read only after SaveChangesAsync, once the insert has gone through.
        return zoneCategory.Id;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(
        AddOrUpdateZoneCategory data,
        string updatedBy)
    {
        // The id is needed both to load the row and to exclude that row from the name check below.
        if (data.Id is null)
        {
            return Error.Validation(
                code: "General.Validation",
                description: "Zone Category id is required for update.");
        }

        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return Error.Validation(
                code: "General.Validation",
                description: "Name can't be blank.");
        }

        // Zones are included and tracked so that assigning a new list below replaces the
        // category's current zone links instead of adding to them.
        ZoneCategory? zoneCategory = await _db.ZoneCategories
            .Include(z => z.Zones)
            .FirstOrDefaultAsync(z => z.Id == data.Id)
            .ConfigureAwait(false);

        if (zoneCategory is null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "Zone Category not found.");
        }

        // The category's own id is excluded, so a rename that only changes case, such as 'dock' to
        // 'Dock', passes.
        bool duplicate = await _db.ZoneCategories
            .AnyAsync(z => z.Name.ToUpper() == data.Name.ToUpper() && z.Id != data.Id)
            .ConfigureAwait(false);

        if (duplicate)
        {
            return Error.Conflict(
                code: "General.Conflict",
                description: "A Zone Category with the same name already exists.");
        }

        List<Zone> zones = [];
        if (data.ZoneIds.Count > 0)
        {
            zones = await _db.Zones
                .Where(z => data.ZoneIds.Contains(z.Id))
                .ToListAsync()
                .ConfigureAwait(false);

            if (zones.Count != data.ZoneIds.Count)
            {
                return Error.NotFound(
                    code: "General.NotFound",
                    description: "One or more zones could not be found.");
            }
        }

        // The zone list is replaced as a whole. Zones left out of ZoneIds are unlinked, and an
        // empty ZoneIds unlinks all of them.
        zoneCategory.Name = data.Name;
        zoneCategory.Description = data.Description;
        zoneCategory.Zones = zones;
        zoneCategory.UpdatedBy = updatedBy;
        // CreatedDateTime is left unchanged; only the name, description, zones and update fields
        // are written.
        zoneCategory.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    #endregion Writes

    #region Delete

    public async Task<ErrorOr<Success>> DeleteAsync(Guid id)
    {
        // AllocationZonePreferences is loaded only to count references, and a category with any of
        // them is not removed.
        ZoneCategory? zoneCategory = await _db.ZoneCategories
            .Include(z => z.AllocationZonePreferences)
            .FirstOrDefaultAsync(z => z.Id == id)
            .ConfigureAwait(false);

        if (zoneCategory is null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "Zone Category not found.");
        }

        if (zoneCategory.AllocationZonePreferences.Count > 0)
        {
            return Error.Conflict(
                code: "General.Conflict",
                description: "Zone Category is in use by one or more allocation processes and can't be deleted.");
        }

        _db.ZoneCategories.Remove(zoneCategory);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    #endregion Delete
}
