/*
 * Deletes pick ticket batches that no pick ticket references, as part of the order management
 * transition service.
 */
using ErrorOr;

using LinqKit;

using Microsoft.EntityFrameworkCore;

using Mediator;

using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    private async Task ClearPickTicketBatchesAsync(CancellationToken cancellationToken)
    {
        // ExecuteDeleteAsync issues one server-side DELETE without loading batches or updating
        // tracked entities; any batch with at least one pick ticket is kept.
        await _db.PickTicketBatches
            .Where(b => !_db.PickTickets.Any(pt => pt.BatchId == b.Id))
            .ExecuteDeleteAsync(cancellationToken)
            .ConfigureAwait(false);
    }
}
