using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// Reconciles an order's pick-ticket / consolidation line graph against its <see cref="OrderDetail"/> rows.
/// </summary>
public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// Applies the canonical pick/pack status + progress fields onto the existing graph rows and
    /// reports whether anything actually changed.
    /// Does NOT bump <c>UpdatedDateTime</c> when nothing changed, and does not save — the caller
    /// decides whether to persist.
    /// </summary>
    private bool ReconcileLineStatuses(
        IReadOnlyList<OrderDetail> details,
        IReadOnlyDictionary<Guid, int> orderLineNumberById,
        PickTicket pickTicket,
        FulfillableConsolidation consolidation,
        DateTime? packedVerifiedFallbackUtc,
        string updatedBy)
    {
        var anyChanged = false;
        // Every row touched in one pass gets the same UpdatedDateTime.
        var now = DateTime.UtcNow;

        var ptlById = pickTicket?.PickTicketLines.ToDictionary(l => l.Id);
        var ptLookup = pickTicket == null
            ? null
            : BuildLineLookup(pickTicket.PickTicketLines, l => (orderLineNumberById.GetValueOrDefault(l.OrderLineId, l.LineNumber), l.ItemMasterId), "PickTicketLine", pickTicket.Id);
        var consLookup = consolidation == null
            ? null
            : BuildLineLookup(consolidation.Lines.OfType<FulfillableConsolidationLine>(), l => (ptlById != null && ptlById.TryGetValue(l.PickTicketLineId, out var line) ? orderLineNumberById.GetValueOrDefault(line.OrderLineId, l.LineNumber) : l.LineNumber, l.ItemMasterId), "FulfillableConsolidationLine", consolidation.Id);

        foreach (var d in details)
        {
            var pickStatus = DerivePickStatus(d);
            var packStatus = DerivePackStatus(d);

            // A detail with no matching ticket line is skipped, and ticket lines with no detail
            // are left untouched.
            if (ptLookup != null && ptLookup.TryGetValue((d.LineNumber, d.ItemMasterId), out var ptl))
            {
                var touched = false;
                if (ptl.PickStatus != pickStatus) { ptl.PickStatus = pickStatus; touched = true; }
                if (ptl.PickingStartedUtc != d.PickingStartedDateTime) { ptl.PickingStartedUtc = d.PickingStartedDateTime; touched = true; }
                if (ptl.PickingCompletedUtc != d.PickingCompletedDateTime) { ptl.PickingCompletedUtc = d.PickingCompletedDateTime; touched = true; }
                // PickActive is a derived map-screen badge flag; reconcile only ever clears a stale
                // true back to false, never forces true.
                if (ptl.PickActive) { ptl.PickActive = false; touched = true; }
                if (ptl.HasOverflow != d.HasOverflow) { ptl.HasOverflow = d.HasOverflow; touched = true; }
                if (ptl.PickedBy != d.PickedBy) { ptl.PickedBy = d.PickedBy; touched = true; }
                if (ptl.PickLocationId != d.PickLocationId) { ptl.PickLocationId = d.PickLocationId; touched = true; }
                if (ptl.LastAllocationUtc != d.LastAllocationDateTime) { ptl.LastAllocationUtc = d.LastAllocationDateTime; touched = true; }
                if (ptl.DeviceId != d.DeviceId) { ptl.DeviceId = d.DeviceId; touched = true; }
                if (ptl.CurrentCartId != d.CurrentCartId) { ptl.CurrentCartId = d.CurrentCartId; touched = true; }
                if (ptl.PreviousCartId != d.PreviousCartId) { ptl.PreviousCartId = d.PreviousCartId; touched = true; }
                // Audit fields are stamped only on a real change, so a no-op reconcile leaves rows
                // unmodified.
                if (touched)
                {
                    ptl.UpdatedBy = updatedBy;
                    ptl.UpdatedDateTime = now;
                    anyChanged = true;
                }
            }

            // Uses the same (LineNumber, ItemMasterId) key as the pick-ticket side, and only lines
            // of type FulfillableConsolidationLine take part.
            if (consLookup != null && consLookup.TryGetValue((d.LineNumber, d.ItemMasterId), out var cline))
            {
                var touched = false;
                if (cline.PackStatus != packStatus) { cline.PackStatus = packStatus; touched = true; }
                if (cline.PackingStartedUtc != d.PackingStartedDateTime) { cline.PackingStartedUtc = d.PackingStartedDateTime; touched = true; }
                // Canonical value: a real PackingCompletedDateTime wins; otherwise, for a line whose
                // pack status is already Packed, fall back to the caller-supplied timestamp. Lines that
                // are not yet Packed and have no completion snapshot keep a null PackingCompletedUtc.
                var canonicalPackingCompletedUtc = d.PackingCompletedDateTime
                    ?? (packStatus == PackStatus.Packed
                        ? packedVerifiedFallbackUtc
                        : (DateTime?)null);
                if (cline.PackingCompletedUtc != canonicalPackingCompletedUtc) { cline.PackingCompletedUtc = canonicalPackingCompletedUtc; touched = true; }
                // PackActive: derived map badge flag on the consolidation line — mirrors PickActive
                // on PickTicketLine. Reconcile only clears a stale true back to false.
                if (cline.PackActive) { cline.PackActive = false; touched = true; }
                if (cline.HasOverflow != d.HasOverflow) { cline.HasOverflow = d.HasOverflow; touched = true; }
                if (cline.PackedBy != d.PackedBy) { cline.PackedBy = d.PackedBy; touched = true; }
                if (cline.DeviceId != d.DeviceId) { cline.DeviceId = d.DeviceId; touched = true; }
                if (touched)
                {
                    cline.UpdatedBy = updatedBy;
                    cline.UpdatedDateTime = now;
                    anyChanged = true;
                }
            }
        }

        // True if any line changed; the caller decides whether to save.
        return anyChanged;
    }

    /// <summary>
    /// Builds a key -> line lookup over existing graph rows.
    ///
    /// Tolerant of pre-existing duplicate rows: instead of failing on a repeated key, the lowest-Id
    /// row of each key is used and the remaining rows are logged as residue.
    /// </summary>
    private Dictionary<(int LineNumber, int? ItemMasterId), TLine> BuildLineLookup<TLine>(
        IEnumerable<TLine> lines,
        Func<TLine, (int LineNumber, int? ItemMasterId)> keySelector,
        string entityName,
        Guid parentId)
        where TLine : UniqueKeyedBaseEntity
    {
        var lookup = new Dictionary<(int, int?), TLine>();
        foreach (var group in lines.GroupBy(keySelector))
        {
            // Deterministic winner: lowest Guid Id. No-op for already-clean orders.
            var ordered = group.OrderBy(l => l.Id).ToList();
            var canonical = ordered[0];
            // GroupBy yields each key once, so every key is written exactly once.
            lookup[group.Key] = canonical;
            if (ordered.Count > 1)
            {
                _logger.LogWarning(
                    "Transition reconcile: {EntityName} has {Count} duplicate rows for (LineNumber={LineNumber}, ItemMasterId={ItemMasterId}) under parent {ParentId}. Reconciling against the lowest-Id row only ({CanonicalId}); other rows (Ids=[{ResidueIds}]) are residue from a pre-fix allocation-split sync and need a one-time dedup migration.",
                    entityName,
                    ordered.Count,
                    group.Key.LineNumber,
                    group.Key.ItemMasterId,
                    parentId,
                    canonical.Id,
                    string.Join(",", ordered.Skip(1).Select(l => l.Id))
                );
            }
        }
        return lookup;
    }

    /// <summary>
    /// Copies the live header's cart-compartment attribution onto the pick ticket when they drift.
    /// Stamps UpdatedBy/UpdatedDateTime when it mutates.
    /// </summary>
    /// <returns>True when the pick ticket changed.</returns>
    private static bool ReconcileCartCompartment(
        OrderHeader header,
        PickTicket pickTicket,
        string updatedBy)
    {
        // Nullable.Equals treats two nulls as equal. A null header value with a non-null ticket
        // value clears the ticket.
        if (Nullable.Equals(pickTicket.CartCompartmentId, header.CartCompartmentId))
            return false;

        pickTicket.CartCompartmentId = header.CartCompartmentId;

        pickTicket.UpdatedBy = updatedBy;
        pickTicket.UpdatedDateTime = DateTime.UtcNow;
        return true;
    }

    /// <summary>
    /// Copies the header's cart type onto the pick ticket when they differ. It uses the same null
    /// rules and audit stamping as the compartment reconcile, and returns true when the ticket
    /// changed.
    /// </summary>
    private static bool ReconcileCartType(
        OrderHeader header,
        PickTicket pickTicket,
        string updatedBy)
    {
        if (Nullable.Equals(pickTicket.CartTypeId, header.CartTypeId))
            return false;

        pickTicket.CartTypeId = header.CartTypeId;

        pickTicket.UpdatedBy = updatedBy;
        pickTicket.UpdatedDateTime = DateTime.UtcNow;
        return true;
    }

    /// <summary>
    /// Pick-ticket batch reconcile: keeps the ticket's batch in line with the header's batch.
    /// </summary>
    private static bool ReconcileBatch(
        OrderHeader header,
        PickTicket pickTicket,
        BatchCache batchCache,
        string updatedBy)
    {
        // Batch membership is reconciled independently of ticket creation: attach as soon as the
        // header's batch resolves through the cached batch IDs, and detach when the header has no batch.
        if (header.BatchId == null)
        {
            // With no header batch, the ticket is detached only if it still points at a batch.
            // Otherwise nothing is stamped.
            if (pickTicket.BatchId != null)
            {
                pickTicket.BatchId = null;
                pickTicket.UpdatedBy = updatedBy;
                pickTicket.UpdatedDateTime = DateTime.UtcNow;
                return true;
            }
            return false;
        }

        // A header batch missing from the cache leaves the ticket as it is, neither attached nor
        // detached, until the batch resolves on a later pass.
        if (!batchCache.PickTicketBatchIdByLegacyBatchId.TryGetValue(header.BatchId.Value, out var batchPkId))
            return false;

        if (pickTicket.BatchId != batchPkId)
        {
            pickTicket.BatchId = batchPkId;
            pickTicket.UpdatedBy = updatedBy;
            pickTicket.UpdatedDateTime = DateTime.UtcNow;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Records pick shortages: for every detail with picks whose picked total falls below its
    /// quantity, ensures a short row for the order line linked to the pick-ticket line, and a
    /// performed-short entry carrying the shorted quantity.
    /// </summary>
    /// <returns>True if anything was added or changed.</returns>
    private async Task<bool> ReconcilePickShortsAsync(
        IReadOnlyList<OrderDetail> coalescedDetails,
        IReadOnlyDictionary<Guid, int> orderLineNumberById,
        PickTicket pickTicket,
        string updatedBy,
        CancellationToken cancellationToken)
    {
        var lineLookup = BuildLineLookup(
            pickTicket.PickTicketLines,
            l => (orderLineNumberById.GetValueOrDefault(l.OrderLineId, l.LineNumber), l.ItemMasterId),
            "PickTicketLine",
            pickTicket.Id);

        var orderLineIds = pickTicket.PickTicketLines.Select(l => l.OrderLineId).Distinct().ToList();
        // Loads every short for the ticket's order lines in one query, with the performed entries
        // and linked lines the loop reads and edits. ToDictionary throws on a repeated
        // OrderLineId, so this expects at most one short row per order line.
        var shortsByOrderLineId = (await _db.PickTicketLineShorts
                .Include(s => s.ShortsPerformed)
                .Include(s => s.PickTicketLines)
                .Where(s => orderLineIds.Contains(s.OrderLineId))
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false))
            .ToDictionary(s => s.OrderLineId);

        var anyChanged = false;
        foreach (var d in coalescedDetails)
        {
            // A detail with no picks is treated as not yet picked, not as fully short.
            if (d.OrderDetailPicks.Count == 0)
                continue;

            var pickedQuantity = d.OrderDetailPicks.Sum(p => p.Quantity);
            // Example: Quantity 10 with picks of 4 and 3 gives a shorted quantity of 3. An exact
            // pick gives 0 and an over-pick gives a negative value; both are skipped below.
            var shortedQuantity = d.Quantity - pickedQuantity;
            if (shortedQuantity <= 0)
                continue;

            // Only lines that are finished picking, packed or verified count as short. A line
            // still being picked with a partial total is not recorded yet.
            var isShortable = d.Status == OrderDetailStatus.Complete
                || d.Status == OrderDetailStatus.Packed
                || d.VerifyStatus == OrderDetailVerifyStatus.Verified;
            if (!isShortable || !lineLookup.TryGetValue((d.LineNumber, d.ItemMasterId), out var ptLine))
                continue;

            if (!shortsByOrderLineId.TryGetValue(ptLine.OrderLineId, out var lineShort))
            {
                lineShort = new PickTicketLineShort
                {
                    OrderLineId = ptLine.OrderLineId,
                    UpdatedBy = updatedBy,
                };
                lineShort.PickTicketLines.Add(ptLine);
                _db.PickTicketLineShorts.Add(lineShort);
                // Caches the new short so that a later detail on the same order line reuses it
                // instead of adding a second row.
                shortsByOrderLineId[ptLine.OrderLineId] = lineShort;
                anyChanged = true;
            }
            else if (!lineShort.PickTicketLines.Any(l => l.Id == ptLine.Id))
            {
                lineShort.PickTicketLines.Add(ptLine);
                anyChanged = true;
            }

            // One performed entry per pick-ticket line. A re-run updates its quantity in place
            // rather than appending, so repeated reconciles stay stable.
            var performed = lineShort.ShortsPerformed.FirstOrDefault(p => p.PickTicketLineId == ptLine.Id);
            if (performed == null)
            {
                lineShort.ShortsPerformed.Add(new PickTicketLineShortPerformed
                {
                    ShortedQuantity = shortedQuantity,
                    PickTicketLine = ptLine,
                    UpdatedBy = updatedBy,
                });
                anyChanged = true;
            }
            else if (performed.ShortedQuantity != shortedQuantity)
            {
                performed.ShortedQuantity = shortedQuantity;
                performed.UpdatedBy = updatedBy;
                performed.UpdatedDateTime = DateTime.UtcNow;
                anyChanged = true;
            }
        }

        return anyChanged;
    }
}
