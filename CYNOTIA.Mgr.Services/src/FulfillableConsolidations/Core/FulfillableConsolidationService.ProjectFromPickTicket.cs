/*
 * Turns the quantities picked on one pick ticket into lines of the fulfillable consolidation that
 * the ticket belongs to. It first reads the ticket and its consolidation and rejects tickets that
 * are missing, of the wrong type or in a terminal consolidation. It then sums the picks of each
 * ticket line and matches them, by pick ticket line, to lines already stored. It creates the
 * missing lines and corrects changed quantities in one save. Only when something changed does it
 * call EnsureOpenFulfillmentInternalAsync and publish a state-changed event.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.FulfillableConsolidations;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;

public partial class FulfillableConsolidationService : FulfillableConsolidationServiceBase, IFulfillableConsolidationService
{
    // <summary>
    // Adds or updates fulfillable consolidation lines from the picked quantities of a pick ticket,
    // then ensures an open fulfillment exists. Idempotent per pick ticket line.
    // </summary>
    public async Task<ErrorOr<ProjectFromPickTicketResult>> ProjectFromPickTicketAsync(Guid pickTicketId, CancellationToken cancellationToken)
    {
        // The projection always sets Found, so FirstOrDefaultAsync gives null only when no ticket
        // matches. The nullable casts let the consolidation fields come back as null when the
        // ticket has no consolidation.
        var pt = await _db.PickTickets
            .AsNoTracking()
            .Where(pt => pt.Id == pickTicketId)
            .Select(pt => new
            {
                Found = true,
                pt.PickTicketConsolidationId,
                ConsolidationType = (PickTicketConsolidationType?)(pt.PickTicketConsolidation == null ? null : pt.PickTicketConsolidation.Type),
                ConsolidationStatus = (PickTicketConsolidationStatus?)(pt.PickTicketConsolidation == null ? null : pt.PickTicketConsolidation.Status),
                ConsolidationOrderId = (Guid?)(pt.PickTicketConsolidation == null ? null : pt.PickTicketConsolidation.OrderId),
                ConsolidationSequence = (int?)(pt.PickTicketConsolidation == null ? null : pt.PickTicketConsolidation.Sequence)
            })
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        // A missing ticket is an error, unlike a ticket without a consolidation.
        if (pt is null)
            return FulfillableConsolidationErrors.PickTicketNotFound;

        // A ticket outside any consolidation is not an error; it returns Skipped with no other
        // values set.
        if (pt.PickTicketConsolidationId is null)
            return new ProjectFromPickTicketResult { Skipped = true };

        var consolidationId = pt.PickTicketConsolidationId.Value;

        // Any type other than Fulfillable, including a null one, is rejected before any line is
        // read.
        if (pt.ConsolidationType != PickTicketConsolidationType.Fulfillable)
            return FulfillableConsolidationErrors.WrongConsolidationType;

        // A closed or cancelled consolidation takes no new lines.
        if (pt.ConsolidationStatus is PickTicketConsolidationStatus.Completed or PickTicketConsolidationStatus.Cancelled)
            return FulfillableConsolidationErrors.ConsolidationTerminal(consolidationId, pt.ConsolidationStatus.Value);

        // Build lines directly from PickTicketLines + Pick picked quantities
        var projected = await _db.PickTicketLines
            .AsNoTracking()
            .Where(ptl => ptl.PickTicketId == pickTicketId)
            .Select(ptl => new PickTicketLineProjection
            {
                PickTicketLineId = ptl.Id,
                LineNumber = ptl.LineNumber,
                ItemMasterId = ptl.ItemMasterId,
                LotId = ptl.LotId,
                SerialId = ptl.SerialId,
                BgColor = ptl.BgColor,
                FgColor = ptl.FgColor,
                PickedQuantity = ptl.Picks.Sum(p => p.Quantity),
                CurrentCartId = ptl.CurrentCartId,
                PreviousCartId = ptl.PreviousCartId
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // If nothing was picked (or quantity is zero), skip creation of lines.
        var toCreate = projected.Where(l => l.PickedQuantity > 0).ToList();
        // If every summed quantity is zero or there are no ticket lines, the result is not skipped
        // but reports zero lines, and nothing is saved or published.
        if (toCreate.Count == 0)
            return new ProjectFromPickTicketResult { Skipped = false, LinesAdded = 0, ConsolidationId = consolidationId };

        // Only lines with a positive quantity are looked up. The lookup below is tracked, unlike
        // the reads above, so quantity edits on its rows are written by the later save. Building
        // the dictionary throws if two stored lines share a pick ticket line id.
        var ptLineIds = toCreate.Select(l => l.PickTicketLineId).ToList();

        // Existing FulfillableConsolidationLines (idempotent)
        var existingLines = await _db.FulfillableConsolidationLines
            .Where(cl => cl.ConsolidationId == consolidationId
                      && ptLineIds.Contains(cl.PickTicketLineId))
            .ToDictionaryAsync(cl => cl.PickTicketLineId, cancellationToken)
            .ConfigureAwait(false);

        // One timestamp is shared by every row written in this call.
        var now = DateTime.UtcNow;
        int created = 0;
        int updated = 0;

        foreach (var pl in toCreate)
        {
            if (existingLines.TryGetValue(pl.PickTicketLineId, out var cl))
            {
                // A stored line counts as updated only when its quantity differs. For example,
                // stored 5 and picked 7 sets 7 and adds one to updated. Stored 7 and picked 7
                // changes nothing, so rerunning with the same picks writes nothing.
                if (cl.Quantity != pl.PickedQuantity)
                {
                    cl.Quantity = pl.PickedQuantity;
                    cl.UpdatedBy = "SYSTEM";
                    cl.UpdatedDateTime = now;
                    updated++;
                }
            }
            else
            {
                // New lines copy the item, lot, serial, cart and colour data of the ticket line
                // and take the summed quantity.
                var FulfillableConsolidationLine = new FulfillableConsolidationLine
                {
                    ConsolidationId = consolidationId,
                    PickTicketLineId = pl.PickTicketLineId,
                    LineNumber = pl.LineNumber,
                    Quantity = pl.PickedQuantity,
                    ItemMasterId = pl.ItemMasterId,
                    LotId = pl.LotId,
                    SerialId = pl.SerialId,
                    // Notes and the colours are required columns; a ticket line without colours
                    // gives empty ones.
                    Notes = string.Empty,
                    BgColor = pl.BgColor ?? string.Empty,
                    FgColor = pl.FgColor ?? string.Empty,
                    CurrentCartId = pl.CurrentCartId,
                    PreviousCartId = pl.PreviousCartId,
                    UpdatedBy = "SYSTEM",
                    UpdatedDateTime = now,
                    CreatedDateTime = now
                };

                // Add only stages the row; it is written by the single save below.
                _db.FulfillableConsolidationLines.Add(FulfillableConsolidationLine);
                created++;
            }
        }

        // Created and updated lines are written together in one SaveChangesAsync call.
        if (created > 0 || updated > 0)
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        bool fulfillmentCreated = false;
        if (created > 0 || updated > 0)
        {
            // This runs after the save and uses the consolidation's order id. A null sequence is
            // passed as 0.
            var ensured = await EnsureOpenFulfillmentInternalAsync(
                consolidationId,
                pt.ConsolidationOrderId!.Value,
                pt.ConsolidationSequence.GetValueOrDefault(),
                cancellationToken
            ).ConfigureAwait(false);
            // FulfillmentCreated reports the Created flag of this call and stays false when
            // nothing changed.
            fulfillmentCreated = ensured.Created;

            // The event is published only after the save and the fulfillment step.
            await _publisher.Publish(new PickTicketConsolidationStateChangedEvent(consolidationId, PickTicketConsolidationType.Fulfillable), cancellationToken).ConfigureAwait(false);
        }

        return new ProjectFromPickTicketResult
        {
            Skipped = false,
            LinesAdded = created,
            LinesUpdated = updated,
            FulfillmentCreated = fulfillmentCreated,
            ConsolidationId = consolidationId
        };
    }

}
