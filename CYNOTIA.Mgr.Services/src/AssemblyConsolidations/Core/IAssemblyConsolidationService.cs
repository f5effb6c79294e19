/*
 * Contract for the lifecycle of an assembly consolidation addressed by Guid: attaching or
 * projecting from pick tickets, completing, cancelling, recalculating status, removing from a
 * device, and deleting. Every operation returns an ErrorOr result, and all except
 * RemoveFromDeviceAsync accept a cancellation token.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;

public interface IAssemblyConsolidationService
{
    Task<ErrorOr<Success>> AttachPickTicketAsync(Guid consolidationId, Guid pickTicketId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes only a pick ticket id and returns a result model from the FulfillableConsolidations
    /// namespace.
    /// </summary>
    Task<ErrorOr<ProjectFromPickTicketResult>> ProjectFromPickTicketAsync(Guid pickTicketId, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> CompleteAsync(Guid consolidationId, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> CancelAsync(Guid consolidationId, string? reason = null, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> RecalculateStatusAsync(Guid consolidationId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Batch form of RecalculateStatusAsync over any sequence of consolidation ids.
    /// </summary>
    Task<ErrorOr<Success>> RecalculateStatusesAsync(IEnumerable<Guid> consolidationIds, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid consolidationId);
    Task<ErrorOr<Success>> DeleteAsync(Guid consolidationId, string updatedBy, CancellationToken cancellationToken = default);
    /// <summary>
    /// Batch overload of DeleteAsync; like the single form, it requires the acting user's name.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> consolidationIds, string updatedBy, CancellationToken cancellationToken = default);
}
