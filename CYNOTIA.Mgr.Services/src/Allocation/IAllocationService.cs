using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Allocation.Models;

namespace CYNOTIA.Mgr.Services.Allocation;

/// <summary>
/// Provides semantically-named allocation and deallocation operations. External consumers indicate intent —
/// "allocate this order" or "deallocate this pick ticket" — without needing to understand the internal
/// <c>Type</c> property on <see cref="AllocationRequest{TTarget,TAggregate}"/> or the algorithm methods that
/// resolve each target type.
/// </summary>
/// <remarks>
/// Per-line and per-PT operations under the <see cref="IHaltingService"/> model resume the parent PT's
/// algorithm window when the PT transitions back to <see cref="Mgr.Dom.Entities.Enums.AllocationStatuses.Allocated"/>.
/// </remarks>
public interface IAllocationService
{
    /// <summary>
    /// Deallocates every pick ticket attached to an order, then syncs pick-active offsets to total REALLOC
    /// lines per the established sync pattern. Pass <paramref name="holdPickTickets"/> = <c>true</c> to leave
    /// pick tickets in <see cref="AllocationStatuses.Held"/> after cleanup (only allowed for tickets already held).
    /// </summary>
    Task<ErrorOr<DeallocationResult>> DeallocateOrderAsync(Guid orderId, bool holdPickTickets, string updatedBy);

    /// <summary>
    /// Deallocates a single pick ticket, then resolves its parent order(s) per the PT-internal sync pattern:
    /// stages pending offsets on line-active for every REALLOC line under the PT, then walks the parent
    /// order(s) and pulls the line-active values up to pick-active. Per-line and per-PT operations under
    /// the <see cref="IHaltingService"/> model resume the parent PT's algorithm window — this method
    /// does the cleanup and lets the orchestrator handle the inbetween work.
    /// </summary>
    Task<ErrorOr<DeallocationResult>> DeallocatePickTicketAsync(Guid pickTicketId, bool deallocatePickActive, bool holdPickTickets, string updatedBy);

    /// <summary>
    /// Deallocates specific pick ticket line(s) by ID. Lines may span multiple pick tickets. Holds are
    /// ignored — line-level deallocation does not interact with pick ticket holds.
    /// </summary>
    Task<ErrorOr<DeallocationResult>> DeallocatePickTicketLinesAsync(IReadOnlyList<Guid> lineIds, bool deallocatePickActive, bool holdPickTickets, string updatedBy);

    /// <summary>
    /// Allocates every pick ticket attached to an order. Held tickets are skipped unless
    /// <paramref name="releaseHeldPickTickets"/> = <c>true</c>.
    /// </summary>
    Task<ErrorOr<AllocationResult>> AllocateOrderAsync(Guid orderId, bool releaseHeldPickTickets, string updatedBy);

    /// <summary>
    /// Allocates a single pick ticket. Rejects held tickets unless <paramref name="releaseHeldPickTickets"/> = <c>true</c>
    /// (which releases the hold on the spot). Settles within the spawned algorithm's window via the per-line and
    /// per-PT halt-consolidation path.
    /// </summary>
    Task<ErrorOr<AllocationResult>> AllocatePickTicketAsync(Guid pickTicketId, bool releaseHeldPickTickets, string updatedBy);

    /// <summary>
    /// Allocates specific lines on one or more pick tickets. Lines that are already allocated or that have a
    /// held pick ticket are counted as skipped (held-line semantics — see
    /// <see cref="AllocationResult.LinesSkipped"/>). Set <paramref name="releaseHeldPickTickets"/> = <c>true</c>
    /// to release any held tickets the lines belong to.
    /// </summary>
    Task<ErrorOr<AllocationResult>> AllocatePickTicketLinesAsync(IReadOnlyList<Guid> lineIds, bool releaseHeldPickTickets, string updatedBy);

    /// <summary>
    /// Re-allocates every pick ticket attached to an order that is currently in a state needing work — i.e.,
    /// anything except <see cref="AllocationStatuses.Allocated"/>, <see cref="AllocationStatuses.Held"/>,
    /// <see cref="AllocationStatuses.Wave"/>, or <see cref="AllocationStatuses.Cancelled"/>. Held pick tickets are skipped.
    /// </summary>
    Task<ErrorOr<AllocationResult>> ReallocateOrderAsync(Guid orderId);

    /// <summary>
    /// Re-allocates a single pick ticket if its status indicates it needs allocation work
    /// (<see cref="AllocationStatuses.Created"/>, <see cref="AllocationStatuses.Pending"/>,
    /// <see cref="AllocationStatuses.Failed"/>, <see cref="AllocationStatuses.Backordered"/>, or
    /// <see cref="AllocationStatuses.Reallocate"/>). Returns an empty result for other (terminal) statuses.
    /// </summary>
    Task<ErrorOr<AllocationResult>> ReallocatePickTicketAsync(Guid pickTicketId, bool deallocatePickActive);

    /// <summary>
    /// Re-allocates the subset of the supplied lines whose parent pick tickets are in a state needing work — i.e.,
    /// anything except <see cref="AllocationStatuses.Allocated"/>, <see cref="AllocationStatuses.Held"/>, or
    /// <see cref="AllocationStatuses.Cancelled"/>. Held pick tickets are skipped. Lines are addressed by
    /// their own IDs; the supplied pick tickets are derived.
    /// </summary>
    Task<ErrorOr<AllocationResult>> ReallocatePickTicketLinesAsync(IReadOnlyList<Guid> lineIds, bool deallocatePickActive);
}
