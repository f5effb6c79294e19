namespace CYNOTIA.Mgr.Services.PickTickets.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketBatches;

public partial class PickTicketService : PickTicketServiceBase, IPickTicketService
{
    public async Task<ErrorOr<Success>> RecalculateAllStatusesAsync(Guid pickTicketId)
    {
        // Delegates to the batch form with a single-element list so both paths share one
        // recalculation.
        return await RecalculateAllStatusesForPickTicketsAsync([pickTicketId]).ConfigureAwait(false);
    }

    /// <summary>
    /// Takes a pick ticket out of its batch, leaving its picks intact, and records
    /// it as back in process.
    /// </summary>
    public async Task<ErrorOr<Success>> RemoveFromBatchWithPicksIntact(Guid pickTicketId, string updatedBy)
    {
        var pickTicket = await _db.PickTickets
            .Include(pt => pt.Batch)
            .Include(pt => pt.PickTicketLines)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
            .ConfigureAwait(false);

        if (pickTicket is null)
        {
            return Error.NotFound("General.NotFound", "Could not find pick ticket.");
        }

        // A ticket whose lines are being picked on a device is refused, so the device is not left
        // working a ticket outside its batch.
        if (pickTicket.PickTicketLines.Any(od => od.PickActive))
        {
            return Error.Conflict("General.Conflict", "This pick ticket is active on a device.");
        }

        var prevBatchId = pickTicket.BatchId;
        // The batch name is read before BatchId is cleared, because the log entry must name the
        // batch the ticket left; an unbatched ticket logs an empty name.
        var prevBatchName = pickTicket.Batch?.Name ?? string.Empty;

        pickTicket.BatchId = null;
        pickTicket.CartCompartmentId = null;

        // The batch change is saved before the history entry is added, so a failure on the log
        // write still leaves the ticket out of its batch.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        var now = DateTime.UtcNow;
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.ResetInProcess,
            OrderNumber = pickTicket.PickTicketNumber,
            DateTime1 = now,
            RecordDateTime = now,
            Batch = prevBatchName,
            User = updatedBy,
        });

        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Only a ticket that was actually in a batch raises the batch state event, carrying the
        // previous batch's id.
        if (prevBatchId is not null)
        {
            await _publisher
                .Publish(new PickTicketBatchStateChangedEvent(prevBatchId.Value))
                .ConfigureAwait(false);
        }

        return Result.Success;
    }

    /// <summary>
    /// A line is considered complete once it has reached a final pick status.
    /// </summary>
    private static bool LinePickedComplete(PickTicketLine line) =>
        line.PickStatus == PickStatus.PickedWithShortPicks
        || line.PickStatus == PickStatus.Skipped
        || line.PickStatus == PickStatus.Picked;

    /// <summary>
    /// Records the pick ticket release in the history log, including the pick ticket's custom
    /// fields and the release time.
    /// </summary>
    private void AddReleaseHistoryLog(PickTicket pickTicket, string updatedBy)
    {
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.PickTicketRelease,
            OrderNumber = pickTicket.PickTicketNumber,
            RecordDateTime = DateTime.UtcNow,
            CustomField1 = pickTicket.CustomField1,
            CustomField2 = pickTicket.CustomField2,
            CustomField3 = pickTicket.CustomField3,
            CustomField4 = pickTicket.CustomField4,
            CustomField5 = pickTicket.CustomField5?.ToString(),
            User = updatedBy,
        });
    }

    /// <summary>
    /// Puts a pick ticket on hold: marks it held, returns each unpicked line to unassigned, and
    /// records the hold in the history log along with its custom fields.
    /// </summary>
    private void ApplyHold(PickTicket pickTicket, string updatedBy)
    {
        pickTicket.Status = PickTicketStatus.OnHold;

        foreach (var line in pickTicket.PickTicketLines)
        {
            // Lines already shorted, short picked or picked keep their device; only unfinished
            // lines are released.
            if (!LinePickedComplete(line))
            {
                line.DeviceId = null;
            }
        }

        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.PickTicketHold,
            OrderNumber = pickTicket.PickTicketNumber,
            RecordDateTime = DateTime.UtcNow,
            CustomField1 = pickTicket.CustomField1,
            CustomField2 = pickTicket.CustomField2,
            CustomField3 = pickTicket.CustomField3,
            CustomField4 = pickTicket.CustomField4,
            CustomField5 = pickTicket.CustomField5?.ToString(),
            User = updatedBy,
        });
    }

    /// <summary>
    /// Resets every pack associated with a pick ticket (via its consolidation lines) back to
    /// unpacked.
    /// </summary>
    private async Task<ErrorOr<Success>> ResetRelatedPacksAsync(Guid pickTicketId, string updatedBy)
    {
        var affectedPackIds = await _db.OrderFulfillments
            .Where(of => of.FulfillableConsolidation.Lines.Any(l => l.PickTicketLine.PickTicketId == pickTicketId))
            .Select(of => of.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        var errors = new List<Error>();

        // Each pack is reset on its own and failures are collected rather than stopping the loop,
        // so one failing pack does not keep the others from being reset.
        foreach (var packId in affectedPackIds)
        {
            var result = await this._orderFulfillmentService.ResetPacksAsync(
                packId,
                updatedBy).ConfigureAwait(false);
            if (result.IsError)
            {
                errors.AddRange(result.Errors);
            }
        }

        // With no affected packs the list stays empty and the result is success.
        return errors.Count > 0 ? errors : Result.Success;
    }

    /// <summary>
    /// Determines whether two pick ticket lines can be combined while preserving line-level
    /// serial, lot, and pick-location constraints.
    /// </summary>
    private static bool CanMergeLines(PickTicketLine? source, PickTicketLine? dest, bool overridePickLocation)
    {
        // A missing line on either side means there is nothing to merge.
        if (source == null || dest == null)
        {
            return false;
        }

        // Only lines of the same order line are combined.
        if (source.OrderLineId != dest.OrderLineId)
        {
            return false;
        }

        // Serialized lines cannot be combined.
        if (source.SerialId != null || dest.SerialId != null)
        {
            return false;
        }

        // Lot allocations must match.
        if (source.LotId != dest.LotId)
        {
            return false;
        }

        if (source.PickLocationId != dest.PickLocationId)
        {
            // A line with no picks can take on the other line's pick location; two lines that both
            // hold picks at different locations never merge.
            bool hasPicks = source.Picks.Count > 0;
            bool destHasPicks = dest.Picks.Count > 0;

            if (hasPicks && destHasPicks)
            {
                return false;
            }

            // With an override, the source's location wins, so only a destination that already
            // holds picks blocks the merge; without it, the destination's location wins, so a
            // source with picks blocks it.
            if (overridePickLocation)
            {
                if (destHasPicks && !hasPicks)
                {
                    return false;
                }
            }
            else
            {
                if (hasPicks && !destHasPicks)
                {
                    return false;
                }
            }
        }

        return true;
    }
}
