using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// Service interface for managing area mappings to entities
/// </summary>
public interface IAreaMappingService
{
    /// <summary>
    /// Gets all area mappings
    /// </summary>
    Task<ErrorOr<List<AreaMapping>>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets an area mapping by area ID
    /// </summary>
    Task<ErrorOr<AreaMapping?>> GetByAreaIdAsync(int areaId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all unmapped areas (areas without mappings)
    /// </summary>
    Task<ErrorOr<List<Area>>> GetUnmappedAreasAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates or updates an area mapping
    /// </summary>
    /// <param name="areaId">The CYNOTIA area ID</param>
    /// <param name="type">The WMS entity type to map to</param>
    /// <param name="facilityId">Target facility ID (optional)</param>
    /// <param name="zoneId">Target zone ID</param>
    /// <param name="updatedBy">User creating/updating the mapping</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The created or updated mapping</returns>
    Task<ErrorOr<AreaMapping>> CreateOrUpdateAsync(
        int areaId,
        AreaMappedEntityType type,
        Guid? facilityId,
        int? zoneId,
        string? updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Bulk creates or updates area mappings
    /// </summary>
    Task<ErrorOr<List<AreaMapping>>> BulkCreateOrUpdateAsync(
        List<AreaMappingDto> mappings,
        string? updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes an area mapping
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(Guid areaMappingId, CancellationToken cancellationToken = default);
}
