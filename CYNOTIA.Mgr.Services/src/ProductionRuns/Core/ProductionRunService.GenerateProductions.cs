/*
 * Bulk-generates finished kits on a production run line. It first checks the requested count
 * against the line's remaining quantity and the kit's serial and lot rules. It then resolves the
 * line's BOM into per-kit component needs and checks that caller-supplied consumptions for lot- or
 * serial-tracked components add up exactly. It works out how many kits the order's cart lines and
 * the user's workstation stock can cover. Untracked components are allocated automatically, first
 * from consolidation lines and then from workstation inventory. All consumptions, then all
 * productions, are recorded inside one database transaction that is committed only after every
 * call succeeds.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.ItemBoms.Models;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Core;

public partial class ProductionRunService : ProductionRunServiceBase, IProductionRunService
{
    /// <summary>
    /// Unconsumed quantity left on one assembly consolidation line, which is the first source used
    /// to allocate untracked components.
    /// </summary>
    private sealed record StationLineRemaining(Guid Id, int ItemMasterId, int Remaining);
    /// <summary>
    /// One workstation inventory row with its location and lot, which is the second allocation
    /// source for untracked components.
    /// </summary>
    private sealed record WorkLocationStock(int Id, int ItemMasterId, int LocationId, int? LotId, int Quantity);

    public async Task<ErrorOr<GenerateProductionsResult>> GenerateProductionsAsync(GenerateProductionsRequest request, CancellationToken cancellationToken = default)
    {
        // A count below one is rejected before any database query runs.
        if (request.Quantity < 1)
        {
            return ProductionRunErrors.QuantityRequired;
        }

        var quantity = request.Quantity;

        // The int? cast makes Sum over a line with no productions yield null, so the ?? 0 turns it
        // into 0 rather than failing.
        var runLine = await _db.ProductionRunLines.AsNoTracking()
            .Where(l => l.Id == request.ProductionRunLineId)
            .Select(l => new { l.Id, l.OrderLineId, l.Quantity, l.SourceItemBomVersionId, KitRequireSerial = l.ItemMaster.RequireSerialNumber, KitRequireLot = l.ItemMaster.RequireLotNumber, Produced = l.Productions.Sum(p => (int?)p.Quantity) ?? 0 })
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

        if (runLine is null)
        {
            return ProductionRunErrors.LineNotFound;
        }

        // For example, with a line quantity of 10 and 7 already produced, a request for 3 passes
        // and a request for 4 is rejected.
        if (runLine.Produced + quantity > runLine.Quantity)
        {
            return ProductionRunErrors.ProductionExceedsLineQuantity(runLine.Quantity, runLine.Produced);
        }

        // A serialized kit needs exactly one kit serial per kit being generated.
        if (runLine.KitRequireSerial && request.KitSerialIds.Count != quantity)
        {
            return ProductionRunErrors.KitSerialCountMismatch(quantity, request.KitSerialIds.Count);
        }

        if (runLine.KitRequireLot && request.KitLotId is null)
        {
            return ProductionRunErrors.KitLotRequired;
        }

        // The pattern both rejects a line without a BOM version and binds the id used for
        // resolution.
        if (runLine.SourceItemBomVersionId is not Guid bomVersionId)
        {
            return ProductionRunErrors.LineHasNoBom;
        }

        // The BOM is resolved as of the current UTC time.
        var bomResult = await _resolveBomService.ResolveFromVersionAsync(bomVersionId, null, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
        if (bomResult.IsError)
        {
            return bomResult.Errors;
        }

        // PerKit rounds the scrap-inflated quantity up to whole units, so an effective quantity of
        // 2 with a scrap factor of 0.1 gives ceiling(2.2) = 3.
        var components = bomResult.Value.Components.Select(c => new { c.ItemMasterId, PerKit = (int)Math.Ceiling(c.EffectiveQuantity * (1 + c.ScrapFactor)) }).ToList();
        // A BOM that resolves to no components is treated the same as a missing BOM.
        if (components.Count == 0)
        {
            return ProductionRunErrors.LineHasNoBom;
        }

        var componentIds = components.Select(c => c.ItemMasterId).ToList();

        // The dictionary is keyed by component item master id and holds only BOM components, so it
        // also serves as BOM membership for the checks below.
        var flags = await _db.ItemMasters.AsNoTracking()
            .Where(im => componentIds.Contains(im.Id))
            .Select(im => new { im.Id, im.RequireLotNumber, im.RequireSerialNumber })
            .ToDictionaryAsync(x => x.Id, x => new { x.RequireLotNumber, x.RequireSerialNumber }, cancellationToken)
            .ConfigureAwait(false);

        // A component counts as tracked when it requires either a lot or a serial number.
        bool IsTracked(int itemMasterId) => flags[itemMasterId].RequireLotNumber || flags[itemMasterId].RequireSerialNumber;
        bool RequiresSerial(int itemMasterId) => flags[itemMasterId].RequireSerialNumber;

        foreach (var entry in request.ComponentConsumptions)
        {
            // Each entry must name exactly one source: a consolidation line or a location.
            // Supplying both or neither is rejected.
            if ((entry.AssemblyConsolidationLineId is null) == (entry.SourceLocationId is null))
            {
                return ProductionRunErrors.ConsumptionSourceRequired;
            }

            if (entry.Quantity < 1)
            {
                return ProductionRunErrors.QuantityRequired;
            }

            if (!flags.ContainsKey(entry.ComponentItemMasterId))
            {
                return ProductionRunErrors.ComponentNotInBom(entry.ComponentItemMasterId);
            }

            // Untracked components cannot be supplied by the caller, because they are allocated
            // automatically further down.
            if (!IsTracked(entry.ComponentItemMasterId))
            {
                return ProductionRunErrors.ComponentNotTracked(entry.ComponentItemMasterId);
            }

            if (RequiresSerial(entry.ComponentItemMasterId) && entry.SerialIds.Count != entry.Quantity)
            {
                return ProductionRunErrors.SerialCountMismatch(entry.ComponentItemMasterId, entry.Quantity, entry.SerialIds.Count);
            }
        }

        // Entries are summed per component. Each tracked BOM component must then match PerKit ×
        // quantity exactly, so PerKit 3 for 4 kits requires 12. A component with no entries counts
        // as 0 and fails.
        var consumptionByComponent = request.ComponentConsumptions.GroupBy(e => e.ComponentItemMasterId).ToDictionary(g => g.Key, g => g.Sum(e => e.Quantity));
        foreach (var component in components.Where(c => IsTracked(c.ItemMasterId)))
        {
            var required = component.PerKit * quantity;
            var supplied = consumptionByComponent.GetValueOrDefault(component.ItemMasterId);
            if (supplied != required)
            {
                return ProductionRunErrors.TrackedConsumptionMismatch(component.ItemMasterId, required, supplied);
            }
        }

        // For each component, this sums what remains on consolidation lines for the same order
        // line that are currently on a cart. The remainder is the line quantity minus its recorded
        // consumptions.
        var stationRemaining = await _db.AssemblyConsolidationLines.AsNoTracking()
            .Where(l => l.PickTicketLine.OrderLineId == runLine.OrderLineId && l.CurrentCartId != null && componentIds.Contains(l.ItemMasterId))
            .GroupBy(l => l.ItemMasterId)
            .Select(g => new { ItemMasterId = g.Key, Available = g.Sum(l => l.Quantity - (l.Consumptions.Sum(x => (int?)x.Quantity) ?? 0)) })
            .ToDictionaryAsync(x => x.ItemMasterId, x => x.Available, cancellationToken)
            .ConfigureAwait(false);

        // Only stock at locations whose workstation's active user is the requesting user is
        // counted. A null UserId matches nothing.
        var workLocationAvailable = await _db.Inventories.AsNoTracking()
            .Where(i => i.Location != null && i.Location.WorkStation != null && request.UserId != null && i.Location.WorkStation.ActiveUserId == request.UserId && i.Quantity > 0 && componentIds.Contains(i.ItemMasterId))
            .GroupBy(i => i.ItemMasterId)
            .Select(g => new { ItemMasterId = g.Key, Available = g.Sum(i => i.Quantity) })
            .ToDictionaryAsync(x => x.ItemMasterId, x => x.Available, cancellationToken)
            .ConfigureAwait(false);

        // The buildable count is the minimum over components of available / PerKit using integer
        // division, so 7 available at PerKit 3 allows 2 kits. Components with PerKit 0 are
        // skipped. If none remain, the int.MaxValue sentinel becomes 0 and the request fails.
        var bottleneckMinKits = int.MaxValue;
        foreach (var component in components.Where(c => c.PerKit > 0))
        {
            var available = stationRemaining.GetValueOrDefault(component.ItemMasterId) + workLocationAvailable.GetValueOrDefault(component.ItemMasterId);
            bottleneckMinKits = Math.Min(bottleneckMinKits, available / component.PerKit);
        }

        if (bottleneckMinKits == int.MaxValue) bottleneckMinKits = 0;
        if (bottleneckMinKits < quantity)
        {
            return ProductionRunErrors.InsufficientBuildable(bottleneckMinKits);
        }

        var consumptions = new List<RecordConsumptionRequest>();
        foreach (var entry in request.ComponentConsumptions)
        {
            // Lot and component id are passed only for location-sourced entries. Entries from a
            // consolidation line leave both null.
            int? stationLot = entry.SourceLocationId is null ? null : entry.LotId;
            int? componentForStation = entry.SourceLocationId is null ? null : entry.ComponentItemMasterId;

            // Serial-tracked entries are split into one single-unit consumption per serial. Other
            // entries become one consumption for the whole quantity.
            if (RequiresSerial(entry.ComponentItemMasterId))
            {
                consumptions.AddRange(entry.SerialIds.Select(serialId => new RecordConsumptionRequest
                {
                    ProductionRunLineId = runLine.Id,
                    Quantity = 1,
                    AssemblyConsolidationLineId = entry.AssemblyConsolidationLineId,
                    SourceLocationId = entry.SourceLocationId,
                    ComponentItemMasterId = componentForStation,
                    SerialId = serialId,
                    LotId = stationLot,
                    UserId = request.UserId,
                    UpdatedBy = request.UpdatedBy
                }));
            }
            else
            {
                consumptions.Add(new RecordConsumptionRequest
                {
                    ProductionRunLineId = runLine.Id,
                    Quantity = entry.Quantity,
                    AssemblyConsolidationLineId = entry.AssemblyConsolidationLineId,
                    SourceLocationId = entry.SourceLocationId,
                    ComponentItemMasterId = componentForStation,
                    LotId = stationLot,
                    UserId = request.UserId,
                    UpdatedBy = request.UpdatedBy
                });
            }
        }

        var plainComponents = components.Where(c => !IsTracked(c.ItemMasterId)).ToList();
        var plainIds = plainComponents.Select(c => c.ItemMasterId).ToList();
        // Lines are taken oldest first by creation time. Both queries are skipped when every
        // component is tracked.
        var stationLines = plainIds.Count > 0
            ? await _db.AssemblyConsolidationLines.AsNoTracking()
                .Where(l => l.PickTicketLine.OrderLineId == runLine.OrderLineId && l.CurrentCartId != null && plainIds.Contains(l.ItemMasterId))
                .OrderBy(l => l.CreatedDateTime)
                .Select(l => new StationLineRemaining(
                    l.Id,
                    l.ItemMasterId,
                    l.Quantity - (l.Consumptions.Sum(x => (int?)x.Quantity) ?? 0)))
                .ToListAsync(cancellationToken).ConfigureAwait(false)
            : new List<StationLineRemaining>();

        // Workstation stock is used in inventory id order, with the same active-user filter as the
        // availability query.
        var workLines = plainIds.Count > 0
            ? await _db.Inventories.AsNoTracking()
                .Where(i => i.Location != null && i.Location.WorkStation != null && request.UserId != null && i.Location.WorkStation.ActiveUserId == request.UserId && i.Quantity > 0 && plainIds.Contains(i.ItemMasterId))
                .OrderBy(i => i.Id)
                .Select(i => new WorkLocationStock(
                    i.Id,
                    i.ItemMasterId,
                    i.LocationId.Value,
                    i.LotId,
                    i.Quantity))
                .ToListAsync(cancellationToken).ConfigureAwait(false)
            : new List<WorkLocationStock>();

        foreach (var component in plainComponents)
        {
            // Allocation is greedy. For example, to cover 10 units from station lines holding 4
            // and 8, it takes 4 and then 6 before looking at workstation stock.
            var remainingToCover = component.PerKit * quantity;

            foreach (var line in stationLines.Where(l => l.ItemMasterId == component.ItemMasterId))
            {
                // The loop stops once the need is met, so later lines are left untouched.
                if (remainingToCover <= 0) break;
                var take = Math.Min(line.Remaining, remainingToCover);
                consumptions.Add(new RecordConsumptionRequest
                {
                    ProductionRunLineId = runLine.Id,
                    Quantity = take,
                    AssemblyConsolidationLineId = line.Id,
                    UserId = request.UserId,
                    UpdatedBy = request.UpdatedBy
                });
                remainingToCover -= take;
            }

            foreach (var line in workLines.Where(l => l.ItemMasterId == component.ItemMasterId))
            {
                if (remainingToCover <= 0) break;
                var take = Math.Min(line.Quantity, remainingToCover);
                consumptions.Add(new RecordConsumptionRequest
                {
                    ProductionRunLineId = runLine.Id,
                    Quantity = take,
                    SourceLocationId = line.LocationId,
                    ComponentItemMasterId = component.ItemMasterId,
                    LotId = line.LotId,
                    UserId = request.UserId,
                    UpdatedBy = request.UpdatedBy
                });
                remainingToCover -= take;
            }

            // The per-component pass can still come up short even after the aggregate bottleneck
            // check passed, and it reports zero buildable kits when it does.
            if (remainingToCover > 0)
            {
                return ProductionRunErrors.InsufficientBuildable(0);
            }
        }

        var produced = new List<Guid>();
        // The transaction is committed only at the end. Any early error return leaves it
        // uncommitted when it is disposed, so the consumptions already recorded are not kept.
        await using var tx = await _db.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

        foreach (var consumption in consumptions)
        {
            // All consumptions are recorded before any production, and the first error stops the
            // whole generation.
            var result = await RecordConsumptionAsync(consumption, cancellationToken).ConfigureAwait(false);
            if (result.IsError)
            {
                return result.Errors;
            }
        }

        // A serialized kit gets one production of quantity 1 per kit serial. Otherwise a single
        // production records the full quantity.
        if (runLine.KitRequireSerial)
        {
            foreach (var serialId in request.KitSerialIds)
            {
                var result = await RecordProductionAsync(new RecordProductionRequest
                {
                    ProductionRunLineId = runLine.Id,
                    Quantity = 1,
                    DestinationLocationId = request.KitDestinationLocationId,
                    DestinationLocationScan = request.KitDestinationLocationScan,
                    LotId = request.KitLotId,
                    SerialId = serialId,
                    UserId = request.UserId,
                    UpdatedBy = request.UpdatedBy
                }, cancellationToken).ConfigureAwait(false);

                if (result.IsError)
                {
                    return result.Errors;
                }

                produced.Add(result.Value);
            }
        }
        else
        {
            var result = await RecordProductionAsync(new RecordProductionRequest
            {
                ProductionRunLineId = runLine.Id,
                Quantity = quantity,
                DestinationLocationId = request.KitDestinationLocationId,
                DestinationLocationScan = request.KitDestinationLocationScan,
                LotId = request.KitLotId,
                UserId = request.UserId,
                UpdatedBy = request.UpdatedBy
            }, cancellationToken).ConfigureAwait(false);

            if (result.IsError)
            {
                return result.Errors;
            }

            produced.Add(result.Value);
        }

        // The commit is reached only when every consumption and production call has succeeded.
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);

        _logger.LogInformation("Bulk-generated {Quantity} kit(s) on run line {RunLineId} via {ConsumptionCount} consumption(s).", quantity, runLine.Id, consumptions.Count);

        // ProductionIds holds one id per kit serial, or a single id for a non-serialized kit.
        return new GenerateProductionsResult { ProducedQuantity = quantity, ProductionIds = produced };
    }
}
