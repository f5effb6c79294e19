using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// Service interface for managing legacy zone to area mappings
/// </summary>
public interface IAreaZoneMappingService
{
    /// <summary>
    /// Gets all mapping rows grouped by legacy
    /// area. For each row, both endpoints are resolved to names so the
    /// caller doesn't need a follow-up lookup.
    /// </summary>
    Task<ErrorOr<List<AreaZonePartitionRow>>> GetPartitionsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Upserts a single zone-to-entity mapping row keyed on the
    /// composite (source_area_id, source_zone_id)</summary>
    Task<ErrorOr<Guid>> CreateOrUpdateAsync(
        int? areaId,
        int? sourceZoneId,
        AreaMappedEntityType type,
        Guid? facilityId,
        int? targetZoneId,
        string? updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Bulk upsert; per-dto semantics match <see cref="CreateOrUpdateAsync"/>.
    /// </summary>
    Task<ErrorOr<List<Guid>>> BulkCreateOrUpdateAsync(
        List<AreaZoneMappingDto> mappings,
        string? updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes an entity mapping row</summary>
    Task<ErrorOr<Success>> DeleteAsync(
        Guid areaZoneMappingId,
        CancellationToken cancellationToken = default);
}
