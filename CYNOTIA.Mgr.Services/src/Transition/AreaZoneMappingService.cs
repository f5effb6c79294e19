/*
 * Maps each partition of locations to either a facility or a target zone, upserting one mapping
 * row per partition. A partition is a distinct (AreaId, ZoneId) pair, and either id may be null.
 * GetPartitionsAsync loads the grouped locations, all mappings and the area and zone tables, then
 * joins them in memory. CreateOrUpdateAsync checks the user, the target, the area, the source zone
 * and that the partition has locations, then inserts or updates the row for the pair.
 * BulkCreateOrUpdateAsync feeds it one item at a time.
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
///     Legacy area/source-zone partition mapping. Looks up by the (AreaId, SourceZoneId) pair.
/// </summary>
public class AreaZoneMappingService(ManagerContext db) : IAreaZoneMappingService
{
    /// <summary>Returns each area/source-zone partition of the locations, with its mapping if any.</summary>
    public async Task<ErrorOr<List<AreaZonePartitionRow>>> GetPartitionsAsync(
        CancellationToken cancellationToken = default)
    {
        // Example: three locations in area 1, zone 5 and two in area 1 with no zone give the
        // partitions (1, 5, 3) and (1, null, 2).
        var partitions = await db.Locations
            .AsNoTracking()
            .GroupBy(l => new { l.AreaId, l.ZoneId })
            .Select(g => new { g.Key.AreaId, g.Key.ZoneId, Count = g.Count() })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        // Facility and TargetZone are included only to supply the names in each row.
        var mappings = await db.AreaZoneMappings
            .AsNoTracking()
            .Include(m => m.Facility)
            .Include(m => m.TargetZone)
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        // Keyed by id; GetValueOrDefault below gives null for an id with no row, which leaves the
        // names null.
        var areas = await db.Areas.AsNoTracking()
            .ToDictionaryAsync(a => a.Id, cancellationToken).ConfigureAwait(false);
        var zones = await db.Zones.AsNoTracking()
            .ToDictionaryAsync(z => z.Id, cancellationToken).ConfigureAwait(false);

        // Rows are sorted by area name, then by source zone name; a null name sorts ahead of named
        // ones.
        return partitions
            .Select(p =>
            {
                var area = p.AreaId.HasValue ? areas.GetValueOrDefault(p.AreaId.Value) : null;
                var zone = p.ZoneId.HasValue ? zones.GetValueOrDefault(p.ZoneId.Value) : null;
                // A linear search per partition. In memory null equals null, so a (null, null)
                // partition finds a mapping stored with both ids null.
                var mapping = mappings.FirstOrDefault(m => m.AreaId == p.AreaId && m.SourceZoneId == p.ZoneId);
                return new AreaZonePartitionRow
                {
                    AreaId = p.AreaId,
                    AreaName = area?.Name,
                    AreaType = area?.AreaType.ToString(),
                    SourceZoneId = p.ZoneId,
                    SourceZoneName = zone?.Name,
                    SourceZoneType = zone?.Type.ToString(),
                    LocationCount = p.Count,
                    MappingId = mapping?.Id,
                    MappedEntityType = mapping?.MappedEntityType,
                    FacilityId = mapping?.FacilityId,
                    FacilityName = mapping?.Facility?.Name,
                    TargetZoneId = mapping?.TargetZoneId,
                    TargetZoneName = mapping?.TargetZone?.Name
                };
            })
            .OrderBy(r => r.AreaName)
            .ThenBy(r => r.SourceZoneName)
            .ToList();
    }

    /// <summary>Creates or updates the mapping for the given partition. Returns the row id.</summary>
    public async Task<ErrorOr<Guid>> CreateOrUpdateAsync(
        int? areaId,
        int? sourceZoneId,
        AreaMappedEntityType type,
        Guid? facilityId,
        int? targetZoneId,
        string? updatedBy,
        CancellationToken cancellationToken = default)
    {
        // Checked before any query, so a missing user costs no database work.
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return AreaZoneMappingErrors.UserRequired;
        }

        // The target is validated before the partition, so a bad facility or zone is reported even
        // for an unknown area.
        var validation = await ValidateTargetAsync(type, facilityId, targetZoneId, cancellationToken).ConfigureAwait(false);
        if (validation.IsError)
        {
            return validation.Errors;
        }

        // A null areaId skips the check, since a partition may have no area; the same holds for
        // the source zone below.
        if (areaId.HasValue
            && !await db.Areas.AnyAsync(a => a.Id == areaId.Value, cancellationToken).ConfigureAwait(false))
        {
            return AreaZoneMappingErrors.AreaNotFound;
        }

        if (sourceZoneId.HasValue
            && !await db.Zones.AnyAsync(z => z.Id == sourceZoneId.Value, cancellationToken).ConfigureAwait(false))
        {
            return AreaZoneMappingErrors.SourceZoneNotFound;
        }

        // With EF Core's default null handling, a null areaId matches locations whose AreaId is
        // null. The partition needs at least one location.
        var partitionExists = await db.Locations
            .AnyAsync(l => l.AreaId == areaId && l.ZoneId == sourceZoneId, cancellationToken).ConfigureAwait(false);
        if (!partitionExists)
        {
            return AreaZoneMappingErrors.PartitionNotFound;
        }

        // Tracked so that the edits in the else branch are saved.
        var existing = await db.AreaZoneMappings
            .FirstOrDefaultAsync(m => m.AreaId == areaId && m.SourceZoneId == sourceZoneId, cancellationToken)
            .ConfigureAwait(false);

        if (existing == null)
        {
            existing = new AreaZoneMapping
            {
                AreaId = areaId,
                SourceZoneId = sourceZoneId,
                MappedEntityType = type,
                FacilityId = type == AreaMappedEntityType.Facility ? facilityId : null,
                TargetZoneId = type == AreaMappedEntityType.Zone ? targetZoneId : null,
                UpdatedBy = updatedBy
            };
            db.AreaZoneMappings.Add(existing);
        }
        else
        {
            existing.MappedEntityType = type;
            existing.FacilityId = type == AreaMappedEntityType.Facility ? facilityId : null;
            existing.TargetZoneId = type == AreaMappedEntityType.Zone ? targetZoneId : null;
            existing.UpdatedBy = updatedBy;
            existing.UpdatedDateTime = DateTime.UtcNow;
        }

        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // The row id is read after the save, for new and updated rows alike.
        return existing.Id;
    }

    /// <summary>Bulk-applies a list of mapping DTOs, each upserted in turn; stops at the first error.</summary>
    public async Task<ErrorOr<List<Guid>>> BulkCreateOrUpdateAsync(
        List<AreaZoneMappingDto> mappings,
        string? updatedBy,
        CancellationToken cancellationToken = default)
    {
        // Checked once up front, so an empty list with no user still fails. An empty list with a
        // user returns an empty result.
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return AreaZoneMappingErrors.UserRequired;
        }

        var results = new List<Guid>();
        foreach (var dto in mappings)
        {
            // Each call saves on its own. If the third of five items fails, the first two stay
            // stored and only the error is returned.
            var result = await CreateOrUpdateAsync(
                dto.AreaId, dto.SourceZoneId, dto.MappedEntityType, dto.FacilityId, dto.TargetZoneId,
                updatedBy, cancellationToken).ConfigureAwait(false);
            if (result.IsError)
            {
                return result.Errors;
            }

            results.Add(result.Value);
        }

        return results;
    }

    /// <summary>Deletes an AreaZoneMapping by PK.</summary>
    public async Task<ErrorOr<Success>> DeleteAsync(
        Guid areaZoneMappingId,
        CancellationToken cancellationToken = default)
    {
        var entity = await db.AreaZoneMappings
            .FirstOrDefaultAsync(m => m.Id == areaZoneMappingId, cancellationToken).ConfigureAwait(false);

        if (entity == null)
        {
            return AreaZoneMappingErrors.MappingNotFound;
        }

        db.AreaZoneMappings.Remove(entity);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>Ensures the configured facility or target zone exists before mapping to it.</summary>
    private async Task<ErrorOr<Success>> ValidateTargetAsync(
        AreaMappedEntityType type,
        Guid? facilityId,
        int? targetZoneId,
        CancellationToken cancellationToken)
    {
        // Any type other than Facility is treated as a zone target. Example: Facility with a null
        // facilityId gives FacilityIdRequired before any query.
        if (type == AreaMappedEntityType.Facility)
        {
            if (!facilityId.HasValue)
            {
                return AreaZoneMappingErrors.FacilityIdRequired;
            }

            var facilityExists = await db.Facilities.AnyAsync(f => f.Id == facilityId.Value, cancellationToken)
                .ConfigureAwait(false);
            return facilityExists ? Result.Success : AreaZoneMappingErrors.FacilityNotFound;
        }

        if (!targetZoneId.HasValue)
        {
            return AreaZoneMappingErrors.TargetZoneIdRequired;
        }

        var zoneExists = await db.Zones.AnyAsync(z => z.Id == targetZoneId.Value, cancellationToken).ConfigureAwait(false);
        return zoneExists ? Result.Success : AreaZoneMappingErrors.TargetZoneNotFound;
    }
}
