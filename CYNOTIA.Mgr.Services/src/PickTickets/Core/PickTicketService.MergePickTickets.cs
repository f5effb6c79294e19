/*
 * Merges one pick ticket into another ticket from the same order. Both tickets are loaded with
 * their lines and picks and checked. Ticket-level fields are then applied through MergeApplier.
 * Each source line is either merged by the line service into the first matching destination line,
 * or copied onto the destination together with its picks. The source ticket is then deleted, a
 * state-change event is published for the destination, and a history log is written. Changes are
 * saved in several separate steps, so an error returned partway leaves the earlier steps stored.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Extensions;
using CYNOTIA.Cmn.Services.Merging;
using CYNOTIA.Cmn.Services.Merging.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.PickTicketLines.Models;
using CYNOTIA.Mgr.Services.PickTickets.Core.Models;
using LinqKit;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

public partial class PickTicketService : PickTicketServiceBase, IPickTicketService
{
    public async Task<ErrorOr<Success>> MergePickTicketsAsync(MergePickTicketsWithIds data, string? updatedBy)
    {
        // Merging a ticket into itself would end with the delete step removing the only ticket, so
        // equal ids are rejected before anything is loaded.
        if (data.SourceId == data.DestinationId)
        {
            return Error.Validation("General.Validation", "Source pick ticket and destination pick ticket must be different.");
        }

        // Source picks must be loaded here because the copy loop below reads srcLine.Picks to
        // recreate them on new destination lines.
        PickTicket? source = await _db.PickTickets
            .Include(pt => pt.PickTicketLines)
                .ThenInclude(ptl => ptl.Picks)
                    .ThenInclude(p => p.Lot)
            .Include(pt => pt.PickTicketLines)
                .ThenInclude(ptl => ptl.Picks)
                    .ThenInclude(p => p.Serial)
            .Include(pt => pt.PickTicketLines)
                .ThenInclude(ptl => ptl.ConsolidationLines)
            .FirstOrDefaultAsync(pt => pt.Id == data.SourceId)
            .ConfigureAwait(false);

        if (source == null)
        {
            return Error.NotFound("General.NotFound", "Could not find source pick ticket.");
        }

        // The destination's lines are the candidates that each source line is matched against.
        PickTicket? destination = await _db.PickTickets
            .Include(pt => pt.PickTicketLines)
                .ThenInclude(ptl => ptl.Picks)
                    .ThenInclude(p => p.Lot)
            .Include(pt => pt.PickTicketLines)
                .ThenInclude(ptl => ptl.Picks)
                    .ThenInclude(p => p.Serial)
            .Include(pt => pt.PickTicketLines)
            .FirstOrDefaultAsync(pt => pt.Id == data.DestinationId)
            .ConfigureAwait(false);

        if (destination == null)
        {
            return Error.NotFound("General.NotFound", "Could not find destination pick ticket.");
        }

        if (source.OrderId != destination.OrderId)
        {
            return Error.Validation("General.Validation", "Pick tickets must be from the same order to merge.");
        }

        // A line with PickActive set on either ticket blocks the whole merge, so no line is
        // changed while it is being picked.
        if (source.PickTicketLines.Any(l => l.PickActive) || destination.PickTicketLines.Any(l => l.PickActive))
        {
            return Error.Validation("General.Validation", "Cannot merge pick tickets because lines are pick active.");
        }

        MergeConfiguration<PickTicket> ptConfig = MergeConfiguration.For<PickTicket>();
        // The nested line configuration is required because it is used both to validate the line
        // override fields and by every line merge call.
        if (!ptConfig.TryGetNestedConfiguration<PickTicketLine>("PickTicketLines", out MergeConfiguration<PickTicketLine>? offerLineConfig)
            || offerLineConfig == null)
        {
            return Error.Validation("General.Validation", "No line field configuration found for PickTicketLines.");
        }

        if (data.Config.CombineNotes)
        {
            // Blank notes are skipped, so "A" and "B" give "A; B", while "A" and a null or
            // whitespace source note give just "A".
            destination.Notes = string.Join("; ", new[] { destination.Notes, source.Notes }.Where(s => !string.IsNullOrWhiteSpace(s)));
            // This removes Notes from the caller's override set, so the combined value is not
            // passed to MergeApplier.Apply as an override field.
            data.OverrideFields.Remove("Notes");
        }

        // Any error here returns before anything has been saved.
        ErrorOr<Success> applyPtResult = MergeApplier.Apply(source, destination, data.OverrideFields, ptConfig);
        if (applyPtResult.IsError)
        {
            return applyPtResult.Errors;
        }

        // All line override fields are checked once, before any line is touched, so a bad field
        // name cannot fail halfway through the lines.
        ErrorOr<Success> validateLinesResult = MergeApplier.Validate(data.OverrideLineFields, offerLineConfig);
        if (validateLinesResult.IsError)
        {
            return validateLinesResult.Errors;
        }

        // The ticket-level changes are stored at this point, and later error returns do not undo
        // them.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // merge lines
        var lineResults = new List<(PickTicketLine Line, PickTicketLine Source)>();
        // A copy is walked: the line service removes each merged source line from this context.
        foreach (PickTicketLine srcLine in source.PickTicketLines.ToList())
        {
            // The flag tells CanMergeLines whether PickLocationId is among the overridden line
            // fields.
            IEnumerable<PickTicketLine> matchingLines = destination.PickTicketLines.Where(l => PickTicketService.CanMergeLines(srcLine, l, data.OverrideLineFields.Contains(nameof(PickTicketLine.PickLocationId))));

            bool merged = false;

            foreach (PickTicketLine existingMatch in matchingLines)
            {
                if (!PickTicketService.CanMergeLines(srcLine, existingMatch, data.OverrideLineFields.Contains(nameof(PickTicketLine.PickLocationId))))
                {
                    continue;
                }

                // Only ids are passed, so the line service works from its own reads of both lines.
                ErrorOr<Success> lineResult = await _pickTicketLineService.MergePickTicketLinesAsync(
                    srcLine.Id,
                    existingMatch.Id,
                    data.OverrideLineFields,
                    offerLineConfig,
                    new MergePickTicketLineConfig()
                    {
                        CombineNotes = data.Config.CombineLineNotes
                    }).ConfigureAwait(false);
                if (lineResult.IsError)
                {
                    return lineResult.Errors;
                }
                merged = true;
                // A source line is merged into at most one destination line, which is the first
                // match in destination order.
                break;
            }

            if (!merged)
            {
                // When nothing matches, the source line is copied field by field onto the
                // destination ticket, and its picks are copied in a later loop.
                var newLine = new PickTicketLine
                {
                    LineNumber = srcLine.LineNumber,
                    Quantity = srcLine.Quantity,
                    PickActive = srcLine.PickActive,
                    PickStatus = srcLine.PickStatus,
                    Notes = srcLine.Notes,
                    HasOverflow = srcLine.HasOverflow,
                    BgColor = srcLine.BgColor,
                    FgColor = srcLine.FgColor,
                    PickedBy = srcLine.PickedBy,
                    PickingStartedUtc = srcLine.PickingStartedUtc,
                    PickingCompletedUtc = srcLine.PickingCompletedUtc,
                    LastAllocationUtc = srcLine.LastAllocationUtc,
                    OrderLineId = srcLine.OrderLineId,
                    PickTicketId = destination.Id,
                    ItemMasterId = srcLine.ItemMasterId,
                    PickLocationId = srcLine.PickLocationId,
                    LotId = srcLine.LotId,
                    SerialId = srcLine.SerialId,
                    CurrentCartId = srcLine.CurrentCartId,
                    PreviousCartId = srcLine.PreviousCartId,
                    DeviceId = srcLine.DeviceId,
                    OriginatingItemBomVersionId = srcLine.OriginatingItemBomVersionId,
                    IsBundleComponent = srcLine.IsBundleComponent,
                };
                _db.PickTicketLines.Add(newLine);
                lineResults.Add((newLine, srcLine)); // Track for merging picks later
            }
        }
        // New lines are stored before their picks are created, so every copied pick refers to a
        // line that has already been saved.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Attach picks to destination lines
        foreach (var (newLine, srcLine) in lineResults)
        {
            foreach (var pick in srcLine.Picks)
            {
                // Only the foreign key values of Lot and Serial are copied. The new pick is
                // attached to the new line through its id.
                var newPick = new Pick
                {
                    Quantity = pick.Quantity,
                    LotId = pick.LotId,
                    SerialId = pick.SerialId,
                    LpnActivityId = pick.LpnActivityId,
                    CreatedDateTime = pick.CreatedDateTime,
                    UserId = pick.UserId,
                    DeviceId = pick.DeviceId,
                    PickTicketLineId = newLine.Id
                };

                _db.Picks.Add(newPick);
            }

            // Picks are saved once per copied line, so a failure partway through keeps the picks
            // of lines processed earlier.
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        // The delete runs only after all source lines are handled. Its failure is reported as a
        // Failure because the merge itself is already stored.
        ErrorOr<Success> deleteResult = await DeletePickTicketsCoreAsync(new List<Guid> { source.Id }, updatedBy).ConfigureAwait(false);
        if (deleteResult.IsError)
        {
            return Error.Failure("General.Failure", $"Pick tickets merged but could not delete the source pick ticket: {deleteResult.JoinErrorDescriptionsToString()}");
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        // The event carries the destination's order and batch, because the destination is the
        // ticket that remains after the merge.
        await _publisher.Publish(new PickTicketStateChangedEvent(destination.Id, destination.OrderId, destination.BatchId)).ConfigureAwait(false);

        // Save a history note for the source so merges leave an audit trail.
        _ = _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.PickTicketMerged,
            OrderNumber = source.PickTicketNumber,
            RecordDateTime = DateTime.UtcNow,
            Notes = $"Merged into {destination.PickTicketNumber}",
            CustomField1 = destination.CustomField1,
            CustomField2 = destination.CustomField2,
            CustomField3 = destination.CustomField3,
            CustomField4 = destination.CustomField4,
            CustomField5 = destination.CustomField5?.ToString(),
            User = updatedBy
        });
        // The history log is written in its own save after the event is published.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
