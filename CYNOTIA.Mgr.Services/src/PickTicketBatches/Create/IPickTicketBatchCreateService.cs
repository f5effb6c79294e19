using ErrorOr;
using CYNOTIA.Mgr.Services.PickTicketBatches.Create.Models;

namespace CYNOTIA.Mgr.Services.PickTicketBatches.Create;

/// <summary>
/// Batch creation service. The overloads that take numberOfBatches or batchSize can split one
/// request into several batches, so they return a list of ids.
/// </summary>
public interface IPickTicketBatchCreateService
{
    /// <summary>
    /// Creates exactly one batch and returns its id.
    /// </summary>
    Task<ErrorOr<Guid>> CreateAsync(
        CreatePickTicketBatchWithIds data,
        string createdBy);

    Task<ErrorOr<Guid>> CreateAsync(
        CreatePickTicketBatchWithNames data,
        string createdBy);

    /// <summary>
    /// With both sizing arguments null, this overload still returns a list, which may hold a single
    /// id.
    /// </summary>
    Task<ErrorOr<List<Guid>>> CreateAsync(
        CreatePickTicketBatchWithIds data,
        string createdBy,
        int? numberOfBatches = null,
        int? batchSize = null);

    /// <summary>
    /// Groups the given tickets by the cart type already assigned to them, so different cart types
    /// can end up in separate batches.
    /// </summary>
    Task<ErrorOr<List<Guid>>> CreateByAssignedCartTypeAsync(
        List<Guid> pickTicketIds,
        string createdBy,
        int? numberOfBatches = null,
        int? batchSize = null);

    /// <summary>
    /// Creates batches after removing picking process restrictions.
    /// Clears PickingProcessId on target pick tickets and order shipments before batching.
    /// </summary>
    Task<ErrorOr<List<Guid>>> ReassignPickingProcessAndCreateAsync(
        CreatePickTicketBatchWithIds data,
        string createdBy,
        Guid? pickingProcessId,
        int? numberOfBatches = null,
        int? batchSize = null);

    /// <summary>
    /// Creates batches by assigned cart type after removing picking process restrictions.
    /// Clears PickingProcessId on target pick tickets and order shipments before batching.
    /// </summary>
    Task<ErrorOr<List<Guid>>> ReassignPickingProcessAndCreateByAssignedCartTypeAsync(
        List<Guid> pickTicketIds,
        string createdBy,
        Guid? pickingProcessId,
        int? numberOfBatches = null,
        int? batchSize = null);
}
