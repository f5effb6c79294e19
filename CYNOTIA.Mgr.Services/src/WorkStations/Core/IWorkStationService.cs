using ErrorOr;
using CYNOTIA.Mgr.Services.WorkStations.Core.Models;

namespace CYNOTIA.Mgr.Services.WorkStations.Core;

/// <summary>
/// Operations for creating, updating, and deleting work stations, assigning them to locations, and managing which
/// user is actively using them.
/// </summary>
public interface IWorkStationService
{
    /// <summary>
    /// Lists the assembly stations available within one facility. Stations are always scoped by
    /// facility id, and the same facility scope applies when resolving a scanned value.
    /// </summary>
    Task<IReadOnlyList<AvailableWorkStation>> GetAvailableAssemblyStationsAsync(Guid facilityId, CancellationToken cancellationToken = default);

    /// <summary>Resolves a scanned value within a facility to a work station.</summary>
    Task<ErrorOr<AvailableWorkStation>> ResolveAssemblyStationAsync(Guid facilityId, string scan, CancellationToken cancellationToken = default);

    /// <summary>Creates a new work station.</summary>
    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateWorkStation data, string createdBy, CancellationToken cancellationToken = default);

    /// <summary>Updates a work station's fields.</summary>
    Task<ErrorOr<Success>> UpdateAsync(Guid id, AddOrUpdateWorkStation data, string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>Assigns a location to a work station.</summary>
    Task<ErrorOr<Success>> AssignLocationAsync(Guid workStationId, int locationId, string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>Assigns multiple locations to a work station.</summary>
    Task<ErrorOr<Success>> AssignLocationsAsync(Guid workStationId, IEnumerable<int> locationIds, string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>Removes any work station assignment from a location.</summary>
    Task<ErrorOr<Success>> UnassignLocationAsync(int locationId, string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>Sets the active user for a work station.</summary>
    Task<ErrorOr<Success>> SetActiveUserAsync(Guid workStationId, int userId, CancellationToken cancellationToken = default);

    /// <summary>Clears any active user from a work station.</summary>
    Task<ErrorOr<Success>> ClearActiveUserAsync(Guid workStationId, CancellationToken cancellationToken = default);

    /// <summary>Deletes a work station.</summary>
    Task<ErrorOr<Success>> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
