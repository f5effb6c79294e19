/*
 * Links pick tickets to fulfillable consolidations and makes sure a consolidation has an open
 * fulfillment. Both methods first read the consolidation without tracking and return an error
 * result if it is missing or already Completed or Cancelled. Attaching then checks the tracked
 * pick ticket and saves the link only when it changes. It re-projects from the pick ticket whether
 * or not the link changed. The fulfillment call hands off to an internal helper.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;

public partial class FulfillableConsolidationService : FulfillableConsolidationServiceBase, IFulfillableConsolidationService
{
    public async Task<ErrorOr<Success>> AttachPickTicketAsync(
        Guid consolidationId,
        Guid pickTicketId,
        CancellationToken cancellationToken)
    {
        // Only Type, Status and OrderId are read, untracked, because this row is checked but never
        // modified.
        var consolidation = await _db.PickTicketConsolidations
            .AsNoTracking()
            .Where(c => c.Id == consolidationId)
            .Select(c => new { c.Type, c.Status, c.OrderId })
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

        if (consolidation is null)
            return FulfillableConsolidationErrors.NotFound;

        if (consolidation.Type != PickTicketConsolidationType.Fulfillable)
            return FulfillableConsolidationErrors.WrongConsolidationType;

        if (consolidation.Status is PickTicketConsolidationStatus.Completed or PickTicketConsolidationStatus.Cancelled)
            return FulfillableConsolidationErrors.ConsolidationTerminal(consolidationId, consolidation.Status);

        // The ticket is loaded tracked because its consolidation link and timestamp may be written
        // and saved below.
        var pickTicket = await _db.PickTickets
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId, cancellationToken).ConfigureAwait(false);

        if (pickTicket is null)
            return FulfillableConsolidationErrors.PickTicketNotFound;

        // A ticket linked to a different consolidation is rejected. One already linked to this
        // consolidation passes and skips the write below.
        if (pickTicket.PickTicketConsolidationId is { } existingId && existingId != consolidationId)
            return FulfillableConsolidationErrors.PickTicketAlreadyAttached(pickTicketId, existingId);

        // The pick ticket and the consolidation must belong to the same order.
        if (pickTicket.OrderId != consolidation.OrderId)
            return FulfillableConsolidationErrors.PickTicketOrderMismatch(
                pickTicketId, pickTicket.OrderId, consolidation.OrderId);

        // The save runs only when the link changes, so repeating the call with the same ids writes
        // nothing but still reaches the projection.
        if (pickTicket.PickTicketConsolidationId != consolidationId)
        {
            pickTicket.PickTicketConsolidationId = consolidationId;
            pickTicket.UpdatedDateTime = DateTime.UtcNow;
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogInformation(
                "Attached pick ticket {PickTicketId} to fulfillable consolidation {ConsolidationId}.",
                pickTicketId, consolidationId);
        }

        var projectionResult = await ProjectFromPickTicketAsync(pickTicketId, cancellationToken).ConfigureAwait(false);
        // Projection errors are returned as they are, even though the link may already have been
        // saved.
        if (projectionResult.IsError)
            return projectionResult.Errors;

        return Result.Success;
    }

    public async Task<ErrorOr<Guid>> EnsureOpenFulfillmentAsync(
        Guid consolidationId,
        CancellationToken cancellationToken)
    {
        // This reads FulfillableConsolidations rather than PickTicketConsolidations and does not
        // check Type.
        var consolidation = await _db.FulfillableConsolidations
            .AsNoTracking()
            .Where(c => c.Id == consolidationId)
            .Select(c => new { c.OrderId, c.Status, c.Sequence })
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

        if (consolidation is null)
            return FulfillableConsolidationErrors.NotFound;

        if (consolidation.Status is PickTicketConsolidationStatus.Cancelled or PickTicketConsolidationStatus.Completed)
            return FulfillableConsolidationErrors.ConsolidationTerminal(consolidationId, consolidation.Status);

        // The order id and sequence passed here come from the untracked read above.
        var result = await EnsureOpenFulfillmentInternalAsync(
            consolidationId,
            consolidation.OrderId,
            consolidation.Sequence,
            cancellationToken).ConfigureAwait(false);

        // Only the first element of the helper's tuple becomes the return value.
        return result.Item1;
    }
}
