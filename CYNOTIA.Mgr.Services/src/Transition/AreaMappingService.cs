/*
 * Keeps the link from an Area to either a Facility or a Zone as AreaMapping rows, read and written
 * through the injected ManagerContext. Reads load without tracking and fill the Area, Facility and
 * Zone navigations. Every write goes through CreateOrUpdateAsync, which checks the user, validates
 * the target with ValidateTargetAsync, confirms the area exists, then inserts or updates and
 * saves. The bulk method calls it row by row, and failures come back as ErrorOr errors rather than
 * exceptions.
 */
#region Imports

using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Transition.Models;

#endregion

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
///     Multi-area mapping. Looks up by AreaId.
/// </summary>
public class AreaMappingService(ManagerContext db) : IAreaMappingService
{
    /// <summary>Returns all area mappings.</summary>
    public async Task<ErrorOr<List<AreaMapping>>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Results are untracked, so edits to them are not saved by a later SaveChangesAsync on
        // this context.
        return await db.AreaMappings
            .AsNoTracking()
            .Include(m => m.Area)
            .Include(m => m.Facility)
            .Include(m => m.Zone)
            .ToListAsync(cancellationToken).ConfigureAwait(false);
    }


    /// <summary>Returns the mapping for an area PK, or null.</summary>
    public async Task<ErrorOr<AreaMapping?>> GetByAreaIdAsync(int areaId, CancellationToken cancellationToken = default)
    {
        // A missing mapping is a success holding null, so callers must check the value, not
        // IsError. If several rows share the AreaId, the first one the database returns is used,
        // with no ordering.
        return await db.AreaMappings
            .AsNoTracking()
            .Include(m => m.Area)
            .Include(m => m.Facility)
            .Include(m => m.Zone)
            .FirstOrDefaultAsync(m => m.AreaId == areaId, cancellationToken).ConfigureAwait(false);
    }


    /// <summary>Returns Area rows that have no mapping.</summary>
    public async Task<ErrorOr<List<Area>>> GetUnmappedAreasAsync(CancellationToken cancellationToken = default)
    {
        // The inner Any becomes a correlated subquery, so the filtering runs in the database and
        // any area with at least one mapping row is left out.
        return await db.Areas
            .Where(a => !db.AreaMappings.Any(m => m.AreaId == a.Id))
            .AsNoTracking()
            .ToListAsync(cancellationToken).ConfigureAwait(false);
    }


    /// <summary>Creates or updates the mapping for the given area. Returns the resulting row.</summary>
    public async Task<ErrorOr<AreaMapping>> CreateOrUpdateAsync(
        int areaId,
        AreaMappedEntityType type,
        Guid? facilityId,
        int? zoneId,
        string updatedBy,
        CancellationToken cancellationToken = default)
    {
        // This check runs before any query, so a blank or whitespace user gives UserRequired
        // without touching the database.
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return AreaMappingErrors.UserRequired;
        }

        // The target is validated before the area is checked, so a request with both a bad area
        // and a bad facility reports the facility error.
        var validation = await ValidateTargetAsync(type, facilityId, zoneId, cancellationToken).ConfigureAwait(false);
        if (validation.IsError)
        {
            return validation.Errors;
        }

        var areaExists = await db.Areas.AnyAsync(a => a.Id == areaId, cancellationToken).ConfigureAwait(false);
        if (!areaExists)
        {
            return AreaMappingErrors.AreaNotFound;
        }

        // This load is tracked, so the property changes in the update branch are written by
        // SaveChangesAsync.
        var existing = await db.AreaMappings
            .FirstOrDefaultAsync(m => m.AreaId == areaId, cancellationToken).ConfigureAwait(false);

        if (existing == null)
        {
            var entity = new AreaMapping
            {
                AreaId = areaId,
                MappedEntityType = type,
                FacilityId = type == AreaMappedEntityType.Facility ? facilityId : null,
                ZoneId = type == AreaMappedEntityType.Zone ? zoneId : null,
                UpdatedBy = updatedBy
            };
            existing = entity;
            db.AreaMappings.Add(existing);
        }
        else
        {
            existing.MappedEntityType = type;
            existing.FacilityId = type == AreaMappedEntityType.Facility ? facilityId : null;
            existing.ZoneId = type == AreaMappedEntityType.Zone ? zoneId : null;
            existing.UpdatedBy = updatedBy;
            // The UTC timestamp is set here, on the update path.
            existing.UpdatedDateTime = DateTime.UtcNow;
        }

        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return existing;
    }


    /// <summary>Bulk-applies a list of mapping DTOs. Each row is upserted in turn.</summary>
    public async Task<ErrorOr<List<AreaMapping>>> BulkCreateOrUpdateAsync(
        List<AreaMappingDto> mappings,
        string updatedBy,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return AreaMappingErrors.UserRequired;
        }

        // An empty list returns an empty success, but only after the user check has passed.
        if (mappings.Count == 0)
        {
            return new List<AreaMapping>();
        }

        var results = new List<AreaMapping>();
        foreach (var dto in mappings)
        {
            // Each row is saved by its own SaveChangesAsync. If the third row fails, the first two
            // stay saved and only the error is returned.
            var result = await CreateOrUpdateAsync(
                dto.AreaId, dto.MappedEntityType, dto.FacilityId, dto.ZoneId,
                updatedBy, cancellationToken).ConfigureAwait(false);
            if (result.IsError)
            {
                return result.Errors;
            }

            results.Add(result.Value);
        }

        return results;
    }


    /// <summary>Deletes an AreaMapping by PK.</summary>
    public async Task<ErrorOr<Success>> DeleteAsync(
        Guid areaMappingId,
        CancellationToken cancellationToken = default)
    {
        // The row is found by its own Id, not by AreaId, and loaded tracked so Remove can delete
        // it.
        var entity = await db.AreaMappings
            .FirstOrDefaultAsync(m => m.Id == areaMappingId, cancellationToken).ConfigureAwait(false);

        if (entity == null)
        {
            return AreaMappingErrors.MappingNotFound;
        }

        db.AreaMappings.Remove(entity);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>Ensures the configured facility or zone exists before mapping an area to it.</summary>
    private async Task<ErrorOr<Success>> ValidateTargetAsync(
        AreaMappedEntityType type,
        Guid? facilityId,
        int? zoneId,
        CancellationToken cancellationToken)
    {
        // Any type other than Facility falls through to the zone checks.
        if (type == AreaMappedEntityType.Facility)
        {
            if (!facilityId.HasValue)
            {
                return AreaMappingErrors.FacilityIdRequired;
            }

            // This only checks that the facility exists.
            var facilityExists = await db.Facilities.AnyAsync(f => f.Id == facilityId.Value, cancellationToken)
                .ConfigureAwait(false);
            return facilityExists ? Result.Success : AreaMappingErrors.FacilityNotFound;
        }

        if (!zoneId.HasValue)
        {
            return AreaMappingErrors.ZoneIdRequired;
        }

        var zoneExists = await db.Zones.AnyAsync(z => z.Id == zoneId.Value, cancellationToken).ConfigureAwait(false);
        return zoneExists ? Result.Success : AreaMappingErrors.ZoneNotFound;
    }
}
