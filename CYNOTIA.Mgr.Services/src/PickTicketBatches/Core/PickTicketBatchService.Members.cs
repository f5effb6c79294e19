using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketBatches;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Mgr.Services.PickTicketBatches.Core;

/// <summary>
/// Written for IPickTicketBatchService: AddPickTicketsToBatchAsync on the real model, where a batch
/// holds its tickets through PickTicket.BatchId (carts are kept only for old data). The shipped
/// cart-compartment form stays in PickTicketBatchService.cs under #if. Tickets follow the rules of
/// PickTicketBatchCreateService: all must exist, none on another batch, none complete.
/// </summary>
public partial class PickTicketBatchService
{
    public async Task<ErrorOr<Success>> AddPickTicketsToBatchAsync(Guid batchId, IEnumerable<Guid> pickTicketIds)
    {
        if (!await _db.PickTicketBatches.AnyAsync(b => b.Id == batchId).ConfigureAwait(false))
            return Error.NotFound("General.NotFound",
                "Could not find batch.");

        var ids = pickTicketIds.Distinct().ToList();
        var tickets = await _db.PickTickets.Where(pt => ids.Contains(pt.Id)).ToListAsync().ConfigureAwait(false);
        if (tickets.Count != ids.Count)
            return Error.NotFound("General.NotFound", "Could not find one or more pick tickets.");

        var batched = tickets.FirstOrDefault(pt => pt.BatchId != null && pt.BatchId != batchId);
        if (batched is not null)
            return Error.Conflict("General.Conflict", $"Pick ticket {batched.PickTicketNumber} is already on a batch.");

        var completed = tickets.FirstOrDefault(pt => pt.Status == PickTicketStatus.Complete);
        if (completed is not null)
            return Error.Validation("General.Validation", $"Pick ticket {completed.PickTicketNumber} is complete.");

        foreach (var pickTicket in tickets)
        {
            pickTicket.BatchId = batchId;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        await _publisher.Publish(new PickTicketStateChangedEvent(
                tickets.Select(pt => new PickTicketStateChange(pt.Id, pt.OrderId, batchId)).ToList()))
            .ConfigureAwait(false);
        await _publisher.Publish(new PickTicketBatchStateChangedEvent(batchId)).ConfigureAwait(false);
        return Result.Success;
    }
}
