using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Allocation;

/// <summary>
/// Resolves whether a pick ticket has a specific <see cref="AllocationTriggers"/> flag set. The host
/// owns the actual mapping from algorithm results to trigger flags, so the resolver is abstracted away
/// from the live tables; this lets the algorithm engine query triggers without taking a direct dependency
/// on the host's trigger storage.
/// </summary>
public interface IAllocationTriggerResolver
{
    /// <summary>
    /// Checks a single pick ticket against one flag. The host owns the mapping from algorithm
    /// results to flags, so the answer depends on the host's current trigger storage.
    /// </summary>
    Task<bool> HasTriggerAsync(Guid pickTicketId, AllocationTriggers trigger, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the subset of the supplied ids that carry the flag. Duplicate input ids collapse
    /// because the result is a set.
    /// </summary>
    Task<HashSet<Guid>> FilterByTriggerAsync(IReadOnlyList<Guid> pickTicketIds, AllocationTriggers trigger, CancellationToken cancellationToken = default);
}
