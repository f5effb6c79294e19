/*
 * Merges one fulfillable consolidation into another that belongs to the same order. It validates
 * the request and folds the source's fields into the destination through merge configurations. It
 * then merges or reassigns lines by pick ticket line, repoints pick tickets and fulfillments, and
 * saves. Only after that save does it delete the source, recalculate the destination's status,
 * publish state-change events and write a history log in a second save. Any failure before the
 * first save returns errors before this method has saved anything.
 */
using ErrorOr;
using LinqKit;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;
using System.Linq.Expressions;
using System.Text.Json;
using System.ComponentModel.DataAnnotations;
using CYNOTIA.Cmn.Extensions;
using CYNOTIA.Cmn.Services.Merging;
using CYNOTIA.Cmn.Services.Merging.Builders;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Cmn.Dom.Entities;


namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;

public partial class FulfillableConsolidationService : FulfillableConsolidationServiceBase, IFulfillableConsolidationService
{
    #region Merging

    public async Task<ErrorOr<ErrorOr.Success>> MergeConsolidationsAsync(
        MergeFulfillableConsolidationsWithIds data,
        string updatedBy,
        CancellationToken cancellationToken = default)
    {
        // Checks run in this order and each returns its own error at once, so a blank user is
        // reported before a same-id request.
        if (string.IsNullOrWhiteSpace(updatedBy))
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");

        // Merging a consolidation into itself is refused before anything is loaded.
        if (data.SourceId == data.DestinationId)
            return FulfillableConsolidationErrors.SameConsolidationCannotMerge;

        var src = await LoadForMergeAsync(data.SourceId, cancellationToken).ConfigureAwait(false);
        if (src == null)
            return FulfillableConsolidationErrors.NotFound;

        var dst = await LoadForMergeAsync(data.DestinationId, cancellationToken).ConfigureAwait(false);
        if (dst == null)
            return FulfillableConsolidationErrors.NotFound;

        // Both consolidations must share an order, and a Completed or Cancelled status on either
        // side stops the merge, with the source checked first.
        if (src.OrderId != dst.OrderId)
            return FulfillableConsolidationErrors.OrderMismatchCannotMerge;

        if (src.Status is PickTicketConsolidationStatus.Completed or PickTicketConsolidationStatus.Cancelled)
            return FulfillableConsolidationErrors.TerminalCannotMerge(src.Id, src.Status);
        if (dst.Status is PickTicketConsolidationStatus.Completed or PickTicketConsolidationStatus.Cancelled)
            return FulfillableConsolidationErrors.TerminalCannotMerge(dst.Id, dst.Status);

        var srcLines = src.Lines.OfType<FulfillableConsolidationLine>().ToList();
        var dstLines = dst.Lines.OfType<FulfillableConsolidationLine>().ToList();

        // A line being packed on either side blocks the whole merge.
        if (srcLines.Any(l => l.PackActive) || dstLines.Any(l => l.PackActive))
            return FulfillableConsolidationErrors.PackActiveCannotMerge;

        var config = MergeConfiguration.For<FulfillableConsolidation>();
        // The consolidation configuration must carry a nested "Lines" configuration, which is used
        // later to validate and merge line override fields.
        if (!config.TryGetNestedConfiguration("Lines", out MergeConfiguration<PickTicketConsolidationLine>? lineConfig) || lineConfig == null)
            return FulfillableConsolidationErrors.LineConfigurationMissing;

        if (data.Config.CombineNotes)
        {
            // Non-blank notes are joined with the destination's first, so "A" and "B" give "A; B",
            // while "A" and null give just "A".
            dst.Notes = string.Join(
                "; ",
                new[] { dst.Notes, src.Notes }.Where(s => !string.IsNullOrWhiteSpace(s)));
            // Strip Notes from overrideFields — client can't override a combined value.
            data.OverrideFields.Remove(nameof(PickTicketConsolidation.Notes));
        }

        var consVal = MergeApplier.Apply(src, dst, data.OverrideFields, config);
        if (consVal.IsError) return consVal.Errors;

        // Line override fields are validated once here, before any line is touched.
        var lineVal = MergeApplier.Validate(data.OverrideLineFields, lineConfig);
        if (lineVal.IsError) return lineVal.Errors;

        var now = DateTime.UtcNow;
        // Keys are pick ticket line ids; if several destination lines share one id, only the first
        // is matched.
        var srcLinesByPt = dstLines
            .GroupBy(l => l.PickTicketLineId)
            .ToDictionary(g => g.Key, g => g.First());

        foreach (var srcLine in srcLines)
        {
            // A source line whose pick ticket line already has a destination line is merged into
            // that line; otherwise the source line itself is moved by pointing it at the
            // destination.
            if (srcLinesByPt.TryGetValue(srcLine.PickTicketLineId, out var dstLine))
            {
                var res = MergeConsolidationLines(srcLine, dstLine, data, lineConfig);
                if (res.IsError) return res.Errors;
            }
            else
            {
                srcLine.ConsolidationId = dst.Id;
                srcLine.UpdatedBy = updatedBy;
                srcLine.UpdatedDateTime = now;
            }
        }

        // Every pick ticket of the source is pointed at the destination.
        foreach (var pt in src.PickTickets)
        {
            pt.PickTicketConsolidationId = dst.Id;
            pt.UpdatedBy = updatedBy;
            pt.UpdatedDateTime = now;
        }

        foreach (var of in src.OrderFulfillments)
        {
            // Fulfillments with no shipping packages are deleted rather than moved, while those
            // with packages follow the source's other records to the destination.
            if (of.ShippingPackages.Count == 0)
            {
                _db.OrderFulfillments.Remove(of);
            }
            else
            {
                of.FulfillableConsolidationId = dst.Id;
                of.UpdatedBy = updatedBy;
                of.UpdatedDateTime = now;
            }
        }

        // This save persists all the moves, so DeleteAsync on the source runs only after the moved
        // records point at the destination.
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        var delVal = await this.DeleteAsync(new[] { src.Id }, updatedBy, cancellationToken).ConfigureAwait(false);
        if (delVal.IsError)
            return FulfillableConsolidationErrors.SourceDeleteFailedAfterMerge(delVal.JoinErrorDescriptionsToString());

        var recalcVal = await this.RecalculateStatusAsync(dst.Id, cancellationToken).ConfigureAwait(false);
        if (recalcVal.IsError) return recalcVal.Errors;

        // The consolidation event is always published, and the fulfillment event only when the
        // destination has fulfillments, with one change entry per fulfillment.
        await base._publisher.Publish(new PickTicketConsolidationStateChangedEvent(dst.Id, dst.Type), cancellationToken).ConfigureAwait(false);
        if (dst.OrderFulfillments.Count > 0)
        {
            await base._publisher.Publish(new OrderFulfillmentStateChangedEvent(
                dst.OrderFulfillments.Select(of => new OrderFulfillmentStateChange(of.Id, of.OrderId)).ToArray()),
                cancellationToken).ConfigureAwait(false);
        }

        // The history entry carries the source's number and names the destination; the second save
        // persists it.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.PickTicketConsolidationMerged,
            OrderNumber = src.PickTicketConsolidationNumber,
            RecordDateTime = DateTime.UtcNow,
            Notes = $"Merged into {dst.PickTicketConsolidationNumber}",
            User = updatedBy
        });
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        // LineCount counts every source line, merged or moved, so it can exceed the number of
        // lines actually reassigned.
        _logger.LogInformation(
            "Merged fulfillable consolidation {SourceConsolidationId} into {DestinationConsolidationId}: {PtCount} pick tickets and {LineCount} lines moved.",
            src.Id, dst.Id, src.PickTickets.Count, srcLines.Count);

        return Result.Success;
    }

    #endregion
}
