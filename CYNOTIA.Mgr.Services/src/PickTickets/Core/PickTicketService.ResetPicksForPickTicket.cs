/*
 * Resets a pick ticket's picking progress to an unpicked, available state. It refuses when the
 * ticket is active on a device, when its consolidation is pack active, packed or has started
 * assembly. It loads the ticket with its lines, picks, shorts and consolidation lines, then runs
 * the blocking checks in a fixed order. When asked, it first clears related packs through
 * ResetRelatedPacksAsync and re-checks the database. It then clears line state, removes picks,
 * consolidation lines and shorts, writes a history record, saves, and publishes state-change
 * events only after the save.
 */
using ErrorOr;

using LinqKit;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

public partial class PickTicketService : PickTicketServiceBase, IPickTicketService
{
    /// <summary>
    /// A blank updatedBy is rejected. When resetPacks is true, packs against the related
    /// consolidation are cleared first instead of blocking the reset.
    /// </summary>
    public async Task<ErrorOr<Success>> ResetPicksForPickTicketAsync(Guid pickTicketId, string updatedBy, bool resetPacks = false)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }

        // The later checks and the RemoveRange calls read these collections, so each must be
        // included here; the casts include Packs and Consumptions only for the matching derived
        // consolidation-line types.
        var pickTicket = await _db.PickTickets
            .Include(pt => pt.Batch)
            .Include(pt => pt.PickTicketLines)
            .ThenInclude(ptl => ptl.Picks)
            .Include(pt => pt.PickTicketLines)
            .ThenInclude(ptl => ptl.ShortsPerformed)
            .Include(pt => pt.PickTicketLines)
            .ThenInclude(ptl => ptl.ConsolidationLines)
            .ThenInclude(cl => cl.Consolidation)
            .Include(pt => pt.PickTicketLines)
            .ThenInclude(ptl => ptl.ConsolidationLines)
            .ThenInclude(cl => (cl as FulfillableConsolidationLine).Packs)
            .Include(pt => pt.PickTicketLines)
            .ThenInclude(ptl => ptl.ConsolidationLines)
            .ThenInclude(cl => (cl as AssemblyConsolidationLine).Consumptions)
            .AsSplitQuery()
            .FirstOrDefaultAsync(o => o.Id == pickTicketId)
            .ConfigureAwait(false);

        if (pickTicket is null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");
        }

        var pickTicketLines = pickTicket.PickTicketLines;
        // Collects consolidation lines across all ticket lines and keeps only the fulfillable
        // subtype; the assembly lines below are gathered the same way.
        var fulfillableLines = pickTicketLines.SelectMany(ptl => ptl.ConsolidationLines).ToList()
            .OfType<FulfillableConsolidationLine>().ToList();
        var lineWithActivePack = fulfillableLines.Any(l => l.PackActive);
        var lineWithPacks = fulfillableLines.Any(l => l.Packs.Count > 0);
        // Shipping package items are not loaded with the ticket, so this query asks the database
        // whether any are tied to any line of this ticket.
        var packInUse = await _db.ShippingPackageItems
            .AnyAsync(spi => spi.FulfillableConsolidationLine.PickTicketLine.PickTicketId == pickTicketId)
            .ConfigureAwait(false);
        var assemblyLines = pickTicketLines.SelectMany(ptl => ptl.ConsolidationLines).ToList()
            .OfType<AssemblyConsolidationLine>().ToList();
        var lineWithAssemblyConsumptions = assemblyLines.Any(l => l.Consumptions.Count > 0);

        if (pickTicketLines.Any(ptl => ptl.PickActive))
        {
            return Error.Validation("General.Validation",
                $"Cannot reset picks for pick ticket {pickTicket.PickTicketNumber} because it is active on a device.");
        }

        if (lineWithActivePack)
        {
            return Error.Validation("General.Validation",
                $"Cannot reset picks for pick ticket {pickTicket.PickTicketNumber} because its related consolidation is pack active on a device.");
        }

        // Packs are cleared only when resetPacks is set and something is packed; started assembly
        // blocks this before any pack is touched.
        if ((lineWithPacks || packInUse) && resetPacks)
        {
            if (lineWithAssemblyConsumptions)
            {
                return Error.Validation("General.Validation",
                    $"Cannot reset picks for pick ticket {pickTicket.PickTicketNumber} because its related consolidation has started assembly.");
            }

            var resetResult = await ResetRelatedPacksAsync(pickTicket.Id, updatedBy).ConfigureAwait(false);
            if (resetResult.IsError) return resetResult.Errors;

            // Packs and shipping items are queried again from the database, so the check below
            // reflects what the pack reset actually left behind.
            var remainingPacks = await _db.Packs.AnyAsync(p =>
                p.FulfillableConsolidationLine.PickTicketLine.PickTicketId == pickTicket.Id).ConfigureAwait(false);

            lineWithPacks = remainingPacks;
            packInUse = await _db.ShippingPackageItems
                .AnyAsync(spi => spi.FulfillableConsolidationLine.PickTicketLine.PickTicketId == pickTicketId)
                .ConfigureAwait(false);
        }

        // Remaining packs block the reset whether or not resetPacks was set; only the message
        // differs.
        if (lineWithPacks || packInUse)
        {
            return Error.Validation("General.Validation", resetPacks
                ? $"Cannot reset picks for pick ticket {pickTicket.PickTicketNumber} because packs remain against its related consolidation after resetting them."
                : $"Cannot reset picks for pick ticket {pickTicket.PickTicketNumber} because its related consolidation has packs against it. Turn on Reset Related Packs to clear them as part of this action.");
        }

        // This check is still needed when no packs exist, because the earlier assembly check runs
        // only inside the resetPacks branch.
        if (lineWithAssemblyConsumptions)
        {
            return Error.Validation("General.Validation",
                $"Cannot reset picks for pick ticket {pickTicket.PickTicketNumber} because its related consolidation has started assembly.");
        }

        // With no picks and no line marked picked with short picks, there is nothing to undo:
        // success returns without saving or publishing events.
        if (!pickTicketLines.SelectMany(p => p.Picks).Any())
        {
            if (!pickTicketLines.Any(ptl => ptl.PickStatus == PickStatus.PickedWithShortPicks)) return Result.Success;
        }

        // The consolidation is captured before its consolidation lines are removed, so its event
        // can still be published. It comes from the first consolidation line of the first ticket
        // line that has any.
        var consolidation = pickTicketLines.FirstOrDefault(ptl => ptl.ConsolidationLines.Count > 0)
            ?.ConsolidationLines.FirstOrDefault()?.Consolidation;

        pickTicket.Status = PickTicketStatus.Available;
        pickTicket.CompletedUtc = null;
        pickTicket.InProgressUtc = null;

        foreach (var pickTicketLine in pickTicket.PickTicketLines)
        {
            pickTicketLine.PickStatus = PickStatus.NotPicked;
            pickTicketLine.PickedBy = null;
            pickTicketLine.PickingStartedUtc = null;
            pickTicketLine.PickingCompletedUtc = null;
            pickTicketLine.CurrentCartId = null;
            pickTicketLine.PreviousCartId = null;
            // Shorted quantities are added back. For example, Quantity 7 with shorts of 2 and 1
            // becomes 10.
            pickTicketLine.Quantity += pickTicketLine.ShortsPerformed.Sum(sp => sp.ShortedQuantity);

            // These removals are only tracked and take effect at SaveChangesAsync.
            _db.Picks.RemoveRange(pickTicketLine.Picks);
            _db.PickTicketConsolidationLines.RemoveRange(pickTicketLine.ConsolidationLines);
            _db.PickTicketLineShortsPerformed.RemoveRange(pickTicketLine.ShortsPerformed);
        }

        var timestamp = DateTime.UtcNow;
        // One shared timestamp fills both date fields of the history record.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.ReportedPickError,
            OrderNumber = pickTicket.PickTicketNumber,
            Batch = pickTicket.Batch?.Name,
            DateTime1 = timestamp,
            RecordDateTime = timestamp,
            CustomField1 = pickTicket.CustomField1,
            CustomField2 = pickTicket.CustomField2,
            CustomField3 = pickTicket.CustomField3,
            CustomField4 = pickTicket.CustomField4,
            CustomField5 = pickTicket.CustomField5?.ToString(),
            User = updatedBy
        });

        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Events are published only after the save succeeds, so listeners see the persisted state.
        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId,
            pickTicket.BatchId)).ConfigureAwait(false);

        if (consolidation is not null)
        {
            await _publisher.Publish(new PickTicketConsolidationStateChangedEvent(consolidation.Id,
                consolidation.Type)).ConfigureAwait(false);
        }

        return Result.Success;
    }
}
