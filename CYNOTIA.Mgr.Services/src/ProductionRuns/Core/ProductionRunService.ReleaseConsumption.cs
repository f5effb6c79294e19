/*
 * Releases all or part of a material consumption recorded against a production run line. It loads
 * the consumption and its run line, then clamps the release to the quantity still unallocated. If
 * the consumption has a source location, that amount goes back to stock there through the
 * inventory service. The consumption is then reduced or deleted, and cart assignments on the
 * supplying consolidation line and its pick ticket line are restored. After one save, the
 * supplying consolidation ticket's status is recalculated.
 */
using System.Linq.Expressions;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.ItemBoms.Models;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Core;

/// <summary>
/// Production-run service implementation.
/// </summary>
public partial class ProductionRunService : ProductionRunServiceBase, IProductionRunService
{
    /// <summary>
    /// Releases a consumption — returns its quantity to stock and reduces or removes the consumption.
    /// </summary>
    /// <param name="quantity">
    /// How much to release, defaulting to the whole consumption. Clamped to what is still
    /// unallocated.
    /// </param>
    /// <param name="userId">The releasing operator — credited with the inventory movement.</param>
    /// <param name="updatedBy">The releasing operator's name — the standard audit trail.</param>
    public async Task<ErrorOr<Success>> ReleaseConsumptionAsync(
        Guid consumptionId,
        CancellationToken cancellationToken = default,
        int? quantity = null,
        int? userId = null,
        string updatedBy = null)
    {
        var consumption = await _db.AssemblyConsumptions.FirstOrDefaultAsync(
            c => c.Id == consumptionId, cancellationToken).ConfigureAwait(false);

        // A missing consumption is an error, not a no-op, so a repeated release of a deleted
        // consumption reports not found.
        if (consumption is null)
            return ProductionRunErrors.ConsumptionNotFound;

        var runLine = await _db.ProductionRunLines.FirstOrDefaultAsync(
            l => l.Id == consumption.ProductionRunLineId, cancellationToken).ConfigureAwait(false);

        if (runLine is null)
            return ProductionRunErrors.LineNotFound;

        // Return at most what is still unallocated: releasing allocated (committed) or shipped
        // stock would corrupt inventory.
        int releaseQty;

        if (quantity.HasValue)
        {
            var unallocated = await ComputeUnallocatedQuantityAsync(runLine, consumption, cancellationToken)
                .ConfigureAwait(false);

            if (unallocated.IsError)
                return unallocated.Errors;

            // A caller's quantity is bounded by unallocated only. For example, a request of 7 with
            // 4 unallocated releases 4, and a negative request releases 0.
            releaseQty = Math.Clamp(quantity.Value, 0, unallocated.Value);
        }
        else
        {
            // With no quantity given, the whole consumption is requested, clamped to what is still
            // unallocated.
            var unallocated = await ComputeUnallocatedQuantityAsync(runLine, consumption, cancellationToken)
                .ConfigureAwait(false);

            if (unallocated.IsError)
                return unallocated.Errors;

            // For example, a consumption of 10 with 4 unallocated releases 4, leaving 6 on the
            // consumption.
            releaseQty = Math.Clamp(consumption.Quantity, 0, unallocated.Value);
        }

        // Returns success without touching inventory, the consumption or any ticket when nothing
        // is releasable, whether the cause is zero unallocated or a zero or negative request.
        if (releaseQty <= 0)
            return Result.Success;

        // Consumptions without a source location return no stock, but they are still reduced or
        // removed below.
        if (consumption.SourceLocationId is int sourceLocationId)
        {
            // The lot is resolved to its lot number because the inventory request identifies stock
            // by number.
            var lotNumber = await ResolveLotNumberAsync(consumption.LotId, cancellationToken).ConfigureAwait(false);

            var restored = await _inventoryService.AddInventoryAsync(new AddOrUpdateInventory
            {
                ItemId = consumption.ItemMasterId,
                LocationId = sourceLocationId,
                Quantity = releaseQty,
                LotNumber = lotNumber,
                UserId = userId,
                UpdatedBy = updatedBy
            }).ConfigureAwait(false);

            if (restored.IsError)
                return restored.Errors;
        }

        // The consolidation ticket whose line supplied this consumption.
        Guid? supplyTicketId = null;
        AssemblyConsolidationLine? supplyLine = null;

        // The pick ticket line is loaded with the supply line because its cart fields are restored
        // below. If the supply line is not found, no ticket status is recalculated.
        if (consumption.AssemblyConsolidationLineId is Guid supplyLineId)
        {
            supplyLine = await _db.AssemblyConsolidationLines
                .Include(l => l.PickTicketLine)
                .FirstOrDefaultAsync(l => l.Id == supplyLineId, cancellationToken)
                .ConfigureAwait(false);

            supplyTicketId = supplyLine?.ConsolidationId;
        }

        // A release covering the whole quantity deletes the record rather than leaving a
        // zero-quantity consumption.
        if (releaseQty >= consumption.Quantity)
        {
            _db.AssemblyConsumptions.Remove(consumption);
        }
        else
        {
            consumption.Quantity -= releaseQty;
            consumption.UpdatedBy = updatedBy;
            consumption.UpdatedDateTime = DateTime.UtcNow;
        }

        // The run line is stamped even though none of its own values change here.
        runLine.UpdatedBy = updatedBy;
        runLine.UpdatedDateTime = DateTime.UtcNow;

        if (supplyLine is not null)
        {
            // A cart is restored only when the line has no current cart but remembers a previous
            // one. An existing current cart is never overwritten.
            if (supplyLine.CurrentCartId is null && supplyLine.PreviousCartId is not null)
            {
                supplyLine.CurrentCartId = supplyLine.PreviousCartId;
                supplyLine.PreviousCartId = null;
            }

            if (supplyLine.PickTicketLine.CurrentCartId is null && supplyLine.PickTicketLine.PreviousCartId is not null)
            {
                supplyLine.PickTicketLine.CurrentCartId = supplyLine.PickTicketLine.PreviousCartId;
                supplyLine.PickTicketLine.PreviousCartId = null;
            }
        }

        // The consumption change, run-line stamp and cart restores are persisted together in this
        // single save.
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        if (supplyTicketId is Guid ticketId)
        {
            // This is called after the save has committed the consumption change, so its failure
            // leaves that change in place while still returning the error.
            var ticketResult = await _consolidationService.RecalculateStatusAsync(ticketId, cancellationToken).ConfigureAwait(false);

            if (ticketResult.IsError)
                return ticketResult.Errors;
        }

        _logger.LogInformation("Released {ReleasedQuantity} of consumption {ConsumptionId} from run line {RunLineId}.",
            releaseQty, consumptionId, runLine.Id);

        return Result.Success;
    }
}
