/*
 * Reconciles the new Pick rows of one pick ticket against the legacy OrderDetailPick records on
 * the matching order details, adding, updating or removing Picks through the dbContext without
 * saving them here. Pick ticket lines and order details are paired by a key of effective line
 * number and item master id, where the line number comes from orderLineNumberById when present.
 * For each line, legacy picks are matched to existing Picks by quantity and user, and each match
 * takes lot and serial ids resolved through lotSerialCache. The result tells the caller whether
 * any change was queued.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    public async Task<bool> SyncPickTicketLinesAsync(
        PickTicket pickTicket,
        IReadOnlyList<OrderDetail> coalescedDetails,
        IReadOnlyDictionary<Guid, int> orderLineNumberById,
        LotSerialCache lotSerialCache,
        string updatedBy,
        CancellationToken cancellationToken = default)
    {
        var anyChanges = false;

        // Falls back to the line's own LineNumber when its order line id has no entry; for
        // example, a line with LineNumber 3 whose OrderLineId maps to 5 is keyed as 5.
        int LineNumberOf(Guid orderLineId, int lineNumber) =>
            orderLineNumberById.TryGetValue(orderLineId, out var number) ? number : lineNumber;

        var pickTicketLineIds = pickTicket.PickTicketLines.Select(l => l.Id).ToList();
        // Loads all Picks for the ticket's lines in one query and groups them by line id, so a
        // line with no Picks has no entry and gets an empty list below.
        var existingPicksByPtlId = (await this.dbContext.Picks
            .Where(p => pickTicketLineIds.Contains(p.PickTicketLineId))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false))
            .GroupBy(p => p.PickTicketLineId)
            .ToDictionary(g => g.Key, g => g.ToList());

        // ToDictionary throws if two details share a LineNumber and ItemMasterId.
        var ordersByLineAndItem = coalescedDetails.ToDictionary(d => (d.LineNumber, d.ItemMasterId));

        var ptlLookup = BuildLineLookup(
            pickTicket.PickTicketLines,
            l => (LineNumberOf(l.OrderLineId, l.LineNumber), (int?)l.ItemMasterId),
            "PickTicketLine",
            pickTicket.Id);

        foreach (var pickTicketLine in pickTicket.PickTicketLines)
        {
            // When the lookup holds a different line for this key, this line is skipped, so only
            // the line stored for each key is reconciled.
            if (ptlLookup.TryGetValue((LineNumberOf(pickTicketLine.OrderLineId, pickTicketLine.LineNumber), pickTicketLine.ItemMasterId), out var coalesced)
                && coalesced.Id != pickTicketLine.Id)
            {
                continue;
            }

            // orderDetail stays null when no detail has this key, which leaves the line with no
            // legacy picks.
            ordersByLineAndItem.TryGetValue((LineNumberOf(pickTicketLine.OrderLineId, pickTicketLine.LineNumber), pickTicketLine.ItemMasterId), out var orderDetail);
            var legacyPicks = orderDetail?.OrderDetailPicks.ToList() ?? new List<OrderDetailPick>();
            var existingPicks = existingPicksByPtlId.TryGetValue(pickTicketLine.Id, out var v) ? v : new List<Pick>();

            // With no legacy picks, every existing Pick on the line is removed.
            if (legacyPicks.Count == 0)
            {
                foreach (var stale in existingPicks)
                {
                    this.dbContext.Picks.Remove(stale);
                    anyChanges = true;
                }

                continue;
            }

            var matchedExistingPickIds = new HashSet<Guid>();
            // The null-forgiving operator holds because a non-empty legacy list can only come from
            // a found detail. Each lot/serial record is consumed at most once per line.
            var unconsumedLotSerial = orderDetail!.OrderDetailLotSerials.ToList();

            foreach (var legacyPick in legacyPicks)
            {
                // A record whose lot or serial number equals the cart label, ignoring case, is
                // preferred; otherwise the first unconsumed one is taken, so two picks whose
                // labels match nothing get records one and two in order.
                var matchedLotSerial = unconsumedLotSerial.FirstOrDefault(ls =>
                        string.Equals(ls.LotNumber, legacyPick.CartLabel, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(ls.SerialNumber, legacyPick.CartLabel, StringComparison.OrdinalIgnoreCase))
                    ?? unconsumedLotSerial.FirstOrDefault();

                if (matchedLotSerial is not null)
                {
                    unconsumedLotSerial.Remove(matchedLotSerial);
                }

                // Ids stay null when the number is null, empty or not in the cache.
                var resolvedLotId = matchedLotSerial?.LotNumber is { Length: > 0 } lotNumber
                    && lotSerialCache.LotsByNumber.TryGetValue(lotNumber, out var lotId)
                        ? (int?)lotId
                        : null;
                var resolvedSerialId = matchedLotSerial?.SerialNumber is { Length: > 0 } serialNumber
                    && lotSerialCache.SerialsByNumber.TryGetValue(serialNumber, out var serialId)
                        ? (int?)serialId
                        : null;

                // Picks already matched on this line are excluded, so two legacy picks with equal
                // quantity and user claim two different Picks.
                var duplicateCandidates = existingPicks
                    .Where(p => !matchedExistingPickIds.Contains(p.Id)
                        && p.Quantity == legacyPick.Quantity
                        && p.UserId == legacyPick.UserId)
                    .ToList();

                if (duplicateCandidates.Count > 1)
                {
                    this._logger.LogWarning(
                        "Ambiguous pick match in transition sync for PickTicketLine {PickTicketLineId}: legacy OrderDetailPick " +
                        "(Quantity={Quantity}, UserId={UserId}) matches {MatchCount} existing Picks (Ids=[{ExistingPickIds}]). " +
                        "Lot/serial reconciliation may swap non-deterministically across runs - investigate if a legacy delete+recreate happened.",
                        pickTicketLine.Id,
                        legacyPick.Quantity,
                        legacyPick.UserId,
                        duplicateCandidates.Count,
                        string.Join(",", duplicateCandidates.Select(p => p.Id)));
                }

                // With several candidates the first in query order wins, after the warning above.
                var matchedPick = duplicateCandidates.FirstOrDefault();

                if (matchedPick is null)
                {
                    // With no match a new Pick is created; the cart label becomes the LPN number,
                    // or an empty string when null.
                    this.dbContext.Picks.Add(new Pick
                    {
                        Quantity = legacyPick.Quantity,
                        LpnNumber = legacyPick.CartLabel ?? string.Empty,
                        PickTicketLineId = pickTicketLine.Id,
                        UserId = legacyPick.UserId,
                        LotId = resolvedLotId,
                        SerialId = resolvedSerialId,
                        CreatedDateTime = legacyPick.PickedDateTime,
                        UpdatedBy = updatedBy
                    });
                    anyChanges = true;
                    continue;
                }

                matchedExistingPickIds.Add(matchedPick.Id);

                // Lot and serial are compared separately, so UpdatedBy and the UTC timestamp
                // change only when a value actually differs.
                if (matchedPick.LotId != resolvedLotId)
                {
                    matchedPick.LotId = resolvedLotId;
                    matchedPick.UpdatedBy = updatedBy;
                    matchedPick.UpdatedDateTime = DateTime.UtcNow;
                    anyChanges = true;
                }

                if (matchedPick.SerialId != resolvedSerialId)
                {
                    matchedPick.SerialId = resolvedSerialId;
                    matchedPick.UpdatedBy = updatedBy;
                    matchedPick.UpdatedDateTime = DateTime.UtcNow;
                    anyChanges = true;
                }
            }

            // Existing Picks not claimed by any legacy pick are deleted.
            foreach (var unmatched in existingPicks.Where(p => !matchedExistingPickIds.Contains(p.Id)))
            {
                this.dbContext.Picks.Remove(unmatched);
                anyChanges = true;
            }
        }

        // True when any add, update or remove was queued on any line.
        return anyChanges;
    }
}
