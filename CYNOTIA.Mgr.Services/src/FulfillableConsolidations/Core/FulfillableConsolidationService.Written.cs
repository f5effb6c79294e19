using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;

/// <summary>
/// Written: called by FulfillableConsolidationUpdateService.cs, written nowhere.
/// </summary>
public partial class FulfillableConsolidationService
{
    public async Task<ErrorOr<FulfillableOrderProcess>> GetOrderProcessAsync(Guid orderId, CancellationToken cancellationToken = default)
    {
        var order = await _db.Orders.AsNoTracking()
            .Where(o => o.Id == orderId)
            .Select(o => new { o.OrderProcessId })
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (order is null)
            return FulfillableConsolidationErrors.OrderNotFound;

        // Only a fulfillable process carries a packing process; an order without one, or with a work
        // order process, has none to consolidate under.
        var orderProcess = await _db.FulfillableOrderProcesses.AsNoTracking()
            .FirstOrDefaultAsync(op => op.Id == order.OrderProcessId, cancellationToken).ConfigureAwait(false);

        return orderProcess is null
            ? Error.NotFound("General.NotFound", "Could not find the fulfillable order process of the order.")
            : orderProcess;
    }
}
