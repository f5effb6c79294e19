/*
 * Declares the lifecycle of a fulfillable consolidation: attaching and projecting pick tickets,
 * ensuring an open fulfillment, setting the packing process, completing, cancelling, holding,
 * releasing, merging, deleting, recalculating status and reading the order process. Most calls
 * return ErrorOr wrapping Success or an id, so failures come back as values rather than
 * exceptions. Hold and release work on a batch of ids and return a list of Guids. Most methods
 * accept an optional CancellationToken, and merge and delete each come in two overloads.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;

public interface IFulfillableConsolidationService
{
    Task<ErrorOr<Success>> AttachPickTicketAsync(Guid consolidationId, Guid pickTicketId, CancellationToken cancellationToken = default);

    Task<ErrorOr<ProjectFromPickTicketResult>> ProjectFromPickTicketAsync(Guid pickTicketId, CancellationToken cancellationToken = default);

    // Returns the existing open fulfillment for the caller's workstation, or creates a new one.
    Task<ErrorOr<Guid>> EnsureOpenFulfillmentAsync(Guid consolidationId, CancellationToken cancellationToken = default);

    Task<ErrorOr<Success>> SetPackingProcessAsync(Guid consolidationId, Guid packingProcessId, string updatedBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> CompleteAsync(Guid consolidationId, CancellationToken cancellationToken = default);
    /// <summary>
    /// reason defaults to null, so the signature allows a cancel with no reason.
    /// </summary>
    Task<ErrorOr<Success>> CancelAsync(Guid consolidationId, string reason = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Hold and release return a list of Guids rather than Success, so a batch call hands ids back
    /// to the caller.
    /// </summary>
    Task<ErrorOr<IReadOnlyList<Guid>>> HoldAsync(IReadOnlyList<Guid> consolidationIds, string updatedBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<IReadOnlyList<Guid>>> ReleaseAsync(IReadOnlyList<Guid> consolidationIds, string updatedBy, CancellationToken cancellationToken = default);
    /// <summary>
    /// Status recalculation has a single-id form and a batch form taking any IEnumerable of Guids.
    /// </summary>
    Task<ErrorOr<Success>> RecalculateStatusAsync(Guid consolidationId, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> RecalculateStatusesAsync(IEnumerable<Guid> consolidationIds, CancellationToken cancellationToken = default);
    /// <summary>
    /// RemoveFromDeviceAsync and ResetPacksAsync take no CancellationToken, so callers cannot
    /// cancel them.
    /// </summary>
    Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid consolidationId);
    Task<ErrorOr<Success>> ResetPacksAsync(Guid consolidationId, string updatedBy);
    /// <summary>
    /// Merge is overloaded on the payload type, one naming the consolidations and one giving their
    /// ids; the static type of data picks the overload.
    /// </summary>
    Task<ErrorOr<Success>> MergeAsync(MergeFulfillableConsolidationsWithNames data, string updatedBy, CancellationToken cancellationToken = default);

    Task<ErrorOr<Success>> MergeAsync(MergeFulfillableConsolidationsWithIds data, string updatedBy, CancellationToken cancellationToken = default);

    Task<ErrorOr<Success>> DeleteAsync(Guid consolidationId, string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// The batch delete takes an IEnumerable of ids, while the single form takes one Guid; both
    /// record updatedBy.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> consolidationIds, string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// The fulfillable order process of the consolidated order.
    /// </summary>
    Task<ErrorOr<FulfillableOrderProcess>> GetOrderProcessAsync(Guid orderId, CancellationToken cancellationToken = default);
}
