using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

/// <summary>
/// Written for IPickTicketService (not shipped): RecalculateAllStatusesForPickTicketsAsync.
/// </summary>
public partial class PickTicketService
{
    /// <summary>
    /// A line with nothing picked is NotPicked, with some picked PartiallyPicked, with its quantity
    /// picked Picked; a line already shorted or skipped keeps its status. A ticket on hold or
    /// complete keeps its status; otherwise it is InProgress once anything is picked, else
    /// Available. One query loads the tickets, one save stores them, one event names them.
    /// </summary>
    public async Task<ErrorOr<Success>> RecalculateAllStatusesForPickTicketsAsync(IEnumerable<Guid> pickTicketIds)
    {
        var ids = pickTicketIds.Distinct().ToList();
        var pickTickets = await _db.PickTickets
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.Picks)
            .Where(pt => ids.Contains(pt.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        var missing = ids.Where(id => pickTickets.All(pt => pt.Id != id)).ToList();
        if (missing.Count > 0)
        {
            return Error.NotFound("General.NotFound", $"Could not find pick ticket {missing[0]}.");
        }

        foreach (var pickTicket in pickTickets)
        {
            foreach (var line in pickTicket.PickTicketLines)
            {
                if (line.PickStatus is PickStatus.PickedWithShortPicks or PickStatus.Skipped)
                {
                    continue;
                }

                var picked = line.Picks.Sum(p => p.Quantity);
                line.PickStatus = picked == 0 ? PickStatus.NotPicked
                    : picked < line.Quantity ? PickStatus.PartiallyPicked
                    : PickStatus.Picked;
            }

            if (pickTicket.Status is PickTicketStatus.OnHold or PickTicketStatus.Complete)
            {
                continue;
            }

            pickTicket.Status = pickTicket.PickTicketLines.Any(l => l.Picks.Sum(p => p.Quantity) > 0)
                ? PickTicketStatus.InProgress
                : PickTicketStatus.Available;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        if (pickTickets.Count > 0)
        {
            await _publisher.Publish(new PickTicketStateChangedEvent(
                    pickTickets.Select(pt => new PickTicketStateChange(pt.Id, pt.OrderId, pt.BatchId)).ToList()))
                .ConfigureAwait(false);
        }

        return Result.Success;
    }
}
