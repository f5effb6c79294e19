/*
 * Records component consumption and finished-item production against production run lines, and
 * deletes runs that have no such activity. A consumption draws either from an assembly
 * consolidation (cart) line, checked against what that line still holds, or from a stock location,
 * where inventory is removed through the inventory service. A production adds inventory at a
 * resolved destination, capped by the run line's quantity. Both paths validate the request and run
 * their BOM or consumption checks before any inventory call or database save. Work that depends on
 * the saved rows, a consolidation status recalculation or a run state event, happens only after
 * SaveChangesAsync.
 */
using ErrorOr;

using Mediator;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Events.ProductionRuns;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Create;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Core;

public partial class ProductionRunService : ProductionRunServiceBase, IProductionRunService
{
    private readonly IAssemblyConsolidationCreateService _consolidationCreateService;
    private readonly IAssemblyConsolidationService _consolidationService;
    private readonly IInventoryService _inventoryService;
    private readonly IResolveBomService _resolveBomService;
    private readonly IPublisher _publisher;
    private readonly ILogger<ProductionRunService> _logger;

    public ProductionRunService(
        ManagerContext db,
        IAssemblyConsolidationCreateService consolidationCreateService,
        IAssemblyConsolidationService consolidationService,
        IInventoryService inventoryService,
        IResolveBomService resolveBomService,
        IPublisher publisher,
        ILogger<ProductionRunService> logger) : base(db)
    {
        _consolidationCreateService = consolidationCreateService;
        _consolidationService = consolidationService;
        _inventoryService = inventoryService;
        _resolveBomService = resolveBomService;
        _publisher = publisher;
        _logger = logger;
    }

    /// <summary>
    /// Validates the request, checks the component against the run line's BOM allowance, draws the
    /// stock, and saves an AssemblyConsumption. It returns the new consumption id or the first
    /// failing step's errors.
    /// </summary>
    public async Task<ErrorOr<Guid>> RecordConsumptionAsync(RecordConsumptionRequest request,
        CancellationToken cancellationToken = default)
    {
        if (request.Quantity < 1)
            return ProductionRunErrors.QuantityRequired;

        // Exactly one source must be given. Both a cart line and a location, or neither, is
        // rejected.
        var hasCartSource = request.AssemblyConsolidationLineId is not null;
        var hasLocatorSource = request.SourceLocationId is not null;
        if (hasCartSource == hasLocatorSource)
            return ProductionRunErrors.ConsumptionSourceRequired;

        var runLine = await _db.ProductionRunLines
            .FirstOrDefaultAsync(l => l.Id == request.ProductionRunLineId, cancellationToken);

        if (runLine is null)
            return ProductionRunErrors.LineNotFound;

        var now = DateTime.UtcNow;
        Guid? consolidationIdToRecalc = null;
        // Left at int.MaxValue for the location path; only the cart path reads it.
        var cartRemaining = int.MaxValue;
        AssemblyConsolidationLine? cartSupplyLine = null;

        int componentItemId;
        if (hasCartSource)
        {
            // PickTicketLine is loaded here because the exhaustion step below reads and clears its
            // cart ids.
            cartSupplyLine = await _db.AssemblyConsolidationLines
                .Include(l => l.PickTicketLine)
                .FirstOrDefaultAsync(l => l.Id == request.AssemblyConsolidationLineId!.Value,
                    cancellationToken);

            if (cartSupplyLine is null)
                return ProductionRunErrors.SupplyLineNotFound;

            // Sums every earlier consumption from this cart line; with none it is 0. For example,
            // a line quantity of 10 with 7 consumed leaves cartRemaining 3.
            var cartConsumed = await _db.AssemblyConsumptions
                .Where(c => c.AssemblyConsolidationLineId == cartSupplyLine.Id)
                .SumAsync(c => c.Quantity, cancellationToken);

            componentItemId = cartSupplyLine.ItemMasterId;
            cartRemaining = cartSupplyLine.Quantity - cartConsumed;
            // Kept so the consolidation's status can be recalculated once this consumption is
            // saved.
            consolidationIdToRecalc = cartSupplyLine.ConsolidationId;
        }
        else
        {
            // The location path has no cart line to name the item, so the request must supply the
            // component.
            if (request.ComponentItemMasterId is not { } componentId)
                return ProductionRunErrors.ComponentItemRequired;

            componentItemId = componentId;
        }

        // Runs before stock is removed, so a request outside the BOM allowance leaves inventory
        // unchanged.
        var bomCheck = await EnsureConsumptionWithinBomAsync(
            runLine, componentItemId, request.Quantity, cancellationToken);

        if (bomCheck.IsError)
            return bomCheck.Errors;

        string? lotNumber = null;

        if (hasCartSource)
        {
            // With cartRemaining 3 and a request of 4, the error reports the 3 still available.
            if (request.Quantity > cartRemaining)
                return ProductionRunErrors.InsufficientCartSupply(cartRemaining);
        }
        else
        {
            // The lot number is resolved from the request's lot id and passed to the inventory
            // removal. A failed removal returns before any consumption row is added.
            lotNumber = await ResolveLotNumberAsync(request.LotId, cancellationToken);

            var removal = await _inventoryService.DeleteInventoryAsync(new DeleteInventory
            {
                ItemId = componentItemId,
                LocationId = request.SourceLocationId!.Value,
                Quantity = request.Quantity,
                LotNumber = lotNumber,
                UserId = request.UserId
            });

            if (removal.IsError)
                return removal.Errors;
        }

        var consumption = new AssemblyConsumption
        {
            ProductionRunLineId = runLine.Id,
            ItemMasterId = componentItemId,
            AssemblyConsolidationLineId = request.AssemblyConsolidationLineId,
            SourceLocationId = request.SourceLocationId,
            Quantity = request.Quantity,
            LotId = cartSupplyLine is not null ? cartSupplyLine.LotId : request.LotId,
            SerialId = request.SerialId,
            UserId = request.UserId,
            LpnActivityId = request.LpnActivityId,
            UpdatedBy = request.UpdatedBy,
            UpdatedDateTime = now,
            CreatedDateTime = now
        };

        _db.AssemblyConsumptions.Add(consumption);

        // Set only on the line's first recorded activity; later calls keep the original start
        // time.
        runLine.AssemblyStartedUtc ??= now;
        runLine.UpdatedBy = request.UpdatedBy;
        runLine.UpdatedDateTime = now;

        // When this consumption uses exactly what remains, the cart line and its pick ticket line
        // are taken off their carts. Each current cart id moves to PreviousCartId.
        if (hasCartSource && cartRemaining - request.Quantity == 0)
        {
            if (cartSupplyLine!.CurrentCartId != null)
            {
                cartSupplyLine.PreviousCartId = cartSupplyLine.CurrentCartId;
                cartSupplyLine.CurrentCartId = null;
            }
            if (cartSupplyLine.PickTicketLine.CurrentCartId != null)
            {
                cartSupplyLine.PickTicketLine.PreviousCartId = cartSupplyLine.PickTicketLine.CurrentCartId;
                cartSupplyLine.PickTicketLine.CurrentCartId = null;
            }
        }

        await _db.SaveChangesAsync(cancellationToken);

        // Runs after saving so the recalculation sees this consumption. If it fails, the
        // consumption stays saved and the errors are still returned.
        if (consolidationIdToRecalc.HasValue)
        {
            var recalculate = await _consolidationService.RecalculateStatusAsync(consolidationIdToRecalc.Value, cancellationToken: cancellationToken);

            if (recalculate.IsError)
                return recalculate.Errors;
        }

        _logger.LogInformation(
            "Recorded consumption {ConsumptionId}: {Quantity} of component {ItemMasterId} for run line {RunLineId}.",
            consumption.Id, request.Quantity, componentItemId, runLine.Id);

        return consumption.Id;
    }

    /// <summary>
    /// Validates quantity, destination, line capacity and consumption coverage. It then adds the
    /// item's inventory and saves an AssemblyProduction, returning its id.
    /// </summary>
    public async Task<ErrorOr<Guid>> RecordProductionAsync(RecordProductionRequest request,
        CancellationToken cancellationToken = default)
    {
        if (request.Quantity < 1)
            return ProductionRunErrors.QuantityRequired;

        var destination = await ResolveProductionDestinationAsync(request, cancellationToken);

        if (destination.IsError)
            return destination.Errors;

        var destinationLocationId = destination.Value;

        var runLine = await _db.ProductionRunLines
            .FirstOrDefaultAsync(l => l.Id == request.ProductionRunLineId, cancellationToken);

        if (runLine is null)
            return ProductionRunErrors.LineNotFound;

        var alreadyProduced = await _db.AssemblyProductions
            .Where(p => p.ProductionRunLineId == runLine.Id)
            .SumAsync(p => p.Quantity, cancellationToken);

        // With a line quantity of 10 and 8 already produced, a request of 3 (total 11) is
        // rejected.
        if (alreadyProduced + request.Quantity > runLine.Quantity)
            return ProductionRunErrors.ProductionExceedsLineQuantity(runLine.Quantity, alreadyProduced);

        // Checks that recorded consumption supports the new cumulative total, not just this
        // request's quantity.
        var consumptionCheck = await ValidateCanReachCreatableLineTargetAsync(
            runLine, alreadyProduced + request.Quantity, cancellationToken);

        if (consumptionCheck.IsError)
            return consumptionCheck.Errors;

        // Null when the run line's order line is not found; the value is passed on in the event.
        var orderId = await _db.ItemOrderLines
            .Where(ol => ol.Id == runLine.OrderLineId)
            .Select(ol => (Guid?)ol.OrderId)
            .FirstOrDefaultAsync(cancellationToken);

        var now = DateTime.UtcNow;

        var lotNumber = await ResolveLotNumberAsync(request.LotId, cancellationToken);

        var addition = await _inventoryService.AddInventoryAsync(new AddOrUpdateInventory
        {
            ItemId = runLine.ItemMasterId,
            LocationId = destinationLocationId,
            Quantity = request.Quantity,
            LotNumber = lotNumber,
            UserId = request.UserId,
            UpdatedBy = request.UpdatedBy
        });

        if (addition.IsError)
            return addition.Errors;

        var production = new AssemblyProduction
        {
            ProductionRunLineId = runLine.Id,
            ItemMasterId = runLine.ItemMasterId,
            DestinationLocationId = destinationLocationId,
            Quantity = request.Quantity,
            LotId = request.LotId,
            SerialId = request.SerialId,
            UserId = request.UserId,
            LpnActivityId = request.LpnActivityId,
            UpdatedBy = request.UpdatedBy,
            UpdatedDateTime = now,
            CreatedDateTime = now
        };

        _db.AssemblyProductions.Add(production);

        runLine.AssemblyStartedUtc ??= now;
        // Overwritten on each production, so it holds the most recent recorder.
        runLine.AssembledBy = request.UpdatedBy;
        runLine.UpdatedBy = request.UpdatedBy;
        runLine.UpdatedDateTime = now;

        await _db.SaveChangesAsync(cancellationToken);

        // Published after saving so handlers can read the new production row.
        await _publisher.Publish(new ProductionRunStateChangedEvent(runLine.ProductionRunId, orderId), cancellationToken);

        _logger.LogInformation(
            "Recorded production {ProductionId}: {Quantity} of item {ItemMasterId} for run line {RunLineId} into location {LocationId}.",
            production.Id, request.Quantity, runLine.ItemMasterId, runLine.Id, destinationLocationId);

        return production.Id;
    }

    /// <summary>
    /// Returns how much of a consumption goes beyond what the BOM allocates to units already
    /// produced. Consumptions that come earlier by CreatedDateTime claim the allocation first.
    /// </summary>
    private async Task<ErrorOr<int>> ComputeUnallocatedQuantityAsync(
        ProductionRunLine runLine,
        AssemblyConsumption consumption,
        CancellationToken cancellationToken)
    {
        Guid bomVersionId;

        var alreadyProduced = await _db.AssemblyProductions
            .Where(p => p.ProductionRunLineId == runLine.Id)
            .SumAsync(p => p.Quantity, cancellationToken);

        // With nothing produced or no BOM version on the line, the whole consumption counts as
        // unallocated.
        if (alreadyProduced == 0 || runLine.SourceItemBomVersionId == null)
        {
            return consumption.Quantity;
        }

        bomVersionId = runLine.SourceItemBomVersionId.Value;

        // Resolves the line's BOM version as of the current UTC time.
        var planResult = await _resolveBomService.ResolveFromVersionAsync(
            bomVersionId,
            null,
            DateTime.UtcNow,
            cancellationToken);

        if (planResult.IsError)
            return planResult.Errors;

        var component = planResult.Value.Components
            .FirstOrDefault(c => c.ItemMasterId == consumption.ItemMasterId);

        // A component the BOM does not list has no allocation, so all of it is unallocated.
        if (component is null)
            return consumption.Quantity;

        // Per-unit need includes scrap, rounded up. EffectiveQuantity 2 with ScrapFactor 0.1 gives
        // ceil(2.2) = 3, and 4 produced allocates 12.
        var perUnit = (int)Math.Ceiling(component.EffectiveQuantity * (1m + component.ScrapFactor));
        var allocatedTotal = perUnit * alreadyProduced;

        // Only consumptions created strictly earlier count, so one with the same timestamp is not
        // subtracted.
        var consumedBeforeThis = await _db.AssemblyConsumptions
            .Where(c => c.ProductionRunLineId == runLine.Id
                        && c.ItemMasterId == consumption.ItemMasterId
                        && c.CreatedDateTime < consumption.CreatedDateTime)
            .SumAsync(c => c.Quantity, cancellationToken);

        // Continuing the example: 10 consumed before and a consumption of 5 give clamp(12 − 10, 0,
        // 5) = 2 allocated, so 3 is returned.
        var allocatedStillOutstanding = Math.Clamp(allocatedTotal - consumedBeforeThis, 0, consumption.Quantity);

        return consumption.Quantity - allocatedStillOutstanding;
    }

    /// <summary>
    /// Deletes a run only when none of its lines has recorded production or consumption.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var run = await _db.ProductionRuns
            .FirstOrDefaultAsync(r => r.Id == id, cancellationToken);

        if (run is null)
            return ProductionRunErrors.NotFound;

        // A single production or consumption on any line of the run blocks deletion.
        var hasActivity = await _db.ProductionRunLines
            .AnyAsync(l => l.ProductionRunId == id
                           && (l.Productions.Any() || l.Consumptions.Any()), cancellationToken);

        if (hasActivity)
            return ProductionRunErrors.HasProductionActivity;

        _db.ProductionRuns.Remove(run);
        await _db.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Deleted production run {ProductionRunId}.", id);

        return Result.Success;
    }
}
