using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

/// <summary>
/// Written for PickTicketService (not shipped): DeletePickTicketsCoreAsync, the cascade behind
/// DeleteAsync and the merge.
/// </summary>
public partial class PickTicketService
{
    /// <summary>
    /// Deletes the tickets with their lines, picks and tags, keeping the shorts performed on their
    /// lines (unlinked from the line), and logs each deletion. Every id must exist. Without
    /// <paramref name="skipPrecheck"/> a ticket on a batch or with a line active on a device is a
    /// Conflict; DeleteAsync skips that check (CompletePickTicketAsync deletes a batched ticket that
    /// picked nothing).
    /// </summary>
    private async Task<ErrorOr<Success>> DeletePickTicketsCoreAsync(IEnumerable<Guid> pickTicketIds, string? deletedBy, bool skipPrecheck = false)
    {
        var ids = pickTicketIds.Distinct().ToList();
        var pickTickets = await _db.PickTickets
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.Picks)
            .Include(pt => pt.Batch)
            .Where(pt => ids.Contains(pt.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        var missing = ids.Where(id => pickTickets.All(pt => pt.Id != id)).ToList();
        if (missing.Count > 0)
        {
            return Error.NotFound("General.NotFound", $"Can't find pick ticket {missing[0]}.");
        }

        if (!skipPrecheck)
        {
            var batched = pickTickets.FirstOrDefault(pt => pt.BatchId != null);
            if (batched is not null)
            {
                return Error.Conflict("General.Conflict", $"Pick ticket {batched.PickTicketNumber} is on a batch.");
            }

            var active = pickTickets.FirstOrDefault(pt => pt.PickTicketLines.Any(l => l.PickActive));
            if (active is not null)
            {
                return Error.Conflict("General.Conflict", $"Pick ticket {active.PickTicketNumber} is active on a device.");
            }
        }

        var lineIds = pickTickets.SelectMany(pt => pt.PickTicketLines).Select(l => l.Id).ToList();
        var shortsPerformed = await _db.PickTicketLineShortsPerformed
            .Where(sp => sp.PickTicketLineId.HasValue && lineIds.Contains(sp.PickTicketLineId.Value))
            .ToListAsync()
            .ConfigureAwait(false);
        foreach (var sp in shortsPerformed)
        {
            sp.PickTicketLineId = null;
        }

        var tags = await _db.PickTicketTags.Where(t => ids.Contains(t.PickTicketId)).ToListAsync().ConfigureAwait(false);
        _db.PickTicketTags.RemoveRange(tags);

        var now = DateTime.UtcNow;
        foreach (var pickTicket in pickTickets)
        {
            _db.Picks.RemoveRange(pickTicket.PickTicketLines.SelectMany(l => l.Picks));
            _db.PickTicketLines.RemoveRange(pickTicket.PickTicketLines);
            _db.PickTickets.Remove(pickTicket);
            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = HistoryLogRecordType.PickTicketDeleted,
                OrderNumber = pickTicket.PickTicketNumber,
                Batch = pickTicket.Batch?.Name,
                RecordDateTime = now,
                CustomField1 = pickTicket.CustomField1,
                CustomField2 = pickTicket.CustomField2,
                CustomField3 = pickTicket.CustomField3,
                CustomField4 = pickTicket.CustomField4,
                CustomField5 = pickTicket.CustomField5?.ToString(),
                User = deletedBy
            });
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        await _publisher.Publish(new PickTicketStateChangedEvent(
                pickTickets.Select(pt => new PickTicketStateChange(null, pt.OrderId, pt.BatchId)).ToList()))
            .ConfigureAwait(false);

        return Result.Success;
    }
}
