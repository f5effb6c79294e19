using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Assembly.Models;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.Lots;
using CYNOTIA.Mgr.Services.Lots.Models;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Assembly;

/// <summary>
/// Reads the assembly work of a facility for the station screens: the open production runs and
/// work orders a scan points at, one run line's components with their cart and station stock, and
/// the serial and lot ids behind scanned numbers.
/// </summary>
public class AssemblyService : IAssemblyService
{
    private readonly ManagerContext _db;
    private readonly IResolveBomService _resolveBomService;
    private readonly ILotService _lotService;
    private readonly ILogger<AssemblyService> _logger;

    public AssemblyService(
        ManagerContext db,
        IResolveBomService resolveBomService,
        ILotService lotService,
        ILogger<AssemblyService> logger)
    {
        _db = db;
        _resolveBomService = resolveBomService;
        _lotService = lotService;
        _logger = logger;
    }

    /// <summary>
    /// The scan is tried, trimmed and in any case, as a cart label, then as a run number or a work
    /// order number. A cart gives the open runs and work orders whose lines it carries supply for
    /// (CartId is set); a work order number also gives the open runs building its lines. When the
    /// scan finds no run and no work order (a blank scan included), every open run and every open
    /// work order with kit lines in the facility is returned for the operator to choose from. Open
    /// runs are those not completed, cancelled or on hold; open work orders are neither complete
    /// nor on hold. The acting user does not narrow the lists.
    /// </summary>
    public async Task<ErrorOr<AssemblyWorkItems>> GetAssemblyWorkItemsAsync(int userId, Guid facilityId, string scanData, CancellationToken cancellationToken = default)
    {
        var result = new AssemblyWorkItems();
        var runIds = new List<Guid>();
        var workOrderIds = new List<Guid>();

        var scan = scanData?.Trim() ?? string.Empty;
        if (scan.Length > 0)
        {
            var normalized = scan.ToUpper();
            result.CartId = await _db.Carts.AsNoTracking()
                .Where(c => c.Label.ToUpper() == normalized)
                .Select(c => (int?)c.Id)
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            if (result.CartId is int cartId)
            {
                var orderLineIds = await _db.AssemblyConsolidationLines.AsNoTracking()
                    .Where(l => l.CurrentCartId == cartId)
                    .Select(l => l.PickTicketLine.OrderLineId)
                    .Distinct()
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);

                runIds = await OpenRuns(facilityId)
                    .Where(r => r.Lines.Any(l => orderLineIds.Contains(l.OrderLineId)))
                    .Select(r => r.Id)
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);
                workOrderIds = await OpenWorkOrders(facilityId)
                    .Where(o => o.OrderLines.Any(l => orderLineIds.Contains(l.Id)))
                    .Select(o => o.Id)
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                workOrderIds = await OpenWorkOrders(facilityId)
                    .Where(o => o.OrderNumber.ToUpper() == normalized)
                    .Select(o => o.Id)
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);
                runIds = await OpenRuns(facilityId)
                    .Where(r => r.ProductionRunNumber.ToUpper() == normalized
                                || r.Lines.Any(l => workOrderIds.Contains(l.OrderLine.OrderId)))
                    .Select(r => r.Id)
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        if (runIds.Count == 0 && workOrderIds.Count == 0)
        {
            runIds = await OpenRuns(facilityId)
                .Select(r => r.Id)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);
            workOrderIds = await OpenWorkOrders(facilityId)
                .Where(o => _db.ItemOrderLines.Any(l => l.OrderId == o.Id
                                                       && l.ItemMasterId != null
                                                       && (l.FulfillmentTypeSnapshot == FulfillmentType.Kit
                                                           || l.FulfillmentTypeSnapshot == FulfillmentType.KitConfigurable)))
                .Select(o => o.Id)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        result.ProductionRuns = await BuildRunWorkItemsAsync(runIds, cancellationToken).ConfigureAwait(false);
        result.WorkOrders = await BuildWorkOrderWorkItemsAsync(workOrderIds, cancellationToken).ConfigureAwait(false);

        _logger.LogDebug(
            "Assembly scan '{Scan}' by user {UserId} in facility {FacilityId}: {RunCount} run(s), {WorkOrderCount} work order(s).",
            scan, userId, facilityId, result.ProductionRuns.Count, result.WorkOrders.Count);

        return result;
    }

    /// <summary>
    /// Components come from the line's BOM version: QuantityPerKit is the BOM quantity grossed up
    /// by scrap and rounded up per kit, RequiredQuantity that times the line quantity (the most
    /// the line may consume). Cart sources are the supply lines for the same order line still on
    /// a cart (only <paramref name="cartId"/>'s when given) with something left; station sources
    /// are the stock at <paramref name="workStationId"/>'s locations, none without a station. A
    /// consumption is unallocated for the part that the kits produced so far do not account for,
    /// earliest consumptions first, and only an unallocated consumption can be deleted. A line
    /// without a BOM version lists no components.
    /// </summary>
    public async Task<ErrorOr<ProductionLineInventory>> GetProductionLineInventoryAsync(Guid productionRunLineId, int? cartId, Guid? workStationId, CancellationToken cancellationToken = default)
    {
        var line = await _db.ProductionRunLines.AsNoTracking()
            .Where(l => l.Id == productionRunLineId)
            .Select(l => new
            {
                l.Id,
                l.OrderLineId,
                l.ItemMasterId,
                l.ItemMaster!.ItemNumber,
                l.ItemMaster.ItemDescription,
                l.ItemMaster.ImageUrl,
                l.ItemMaster.RequireSerialNumber,
                l.ItemMaster.RequireLotNumber,
                l.Quantity,
                l.SourceItemBomVersionId,
                Produced = l.Productions.Sum(p => (int?)p.Quantity) ?? 0,
            })
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);
        if (line is null)
        {
            return AssemblyErrors.ProductionRunLineNotFound;
        }

        var perKit = new Dictionary<int, int>();
        if (line.SourceItemBomVersionId is Guid versionId)
        {
            var resolved = await _resolveBomService.ResolveFromVersionAsync(versionId, null, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
            if (resolved.IsError)
            {
                return resolved.Errors;
            }

            foreach (var component in resolved.Value.Components)
            {
                perKit[component.ItemMasterId] = perKit.GetValueOrDefault(component.ItemMasterId)
                    + (int)Math.Ceiling(component.EffectiveQuantity * (1 + component.ScrapFactor));
            }
        }

        var consumptions = await _db.AssemblyConsumptions.AsNoTracking()
            .Where(c => c.ProductionRunLineId == line.Id)
            .OrderBy(c => c.CreatedDateTime)
            .Select(c => new
            {
                c.CreatedDateTime,
                Record = new AssemblyConsumptionRecord
                {
                    ConsumptionId = c.Id,
                    ItemMasterId = c.ItemMasterId,
                    ItemNumber = c.ItemMaster != null ? c.ItemMaster.ItemNumber : string.Empty,
                    Quantity = c.Quantity,
                    LotId = c.LotId,
                    LotNumber = c.Lot != null ? c.Lot.LotNumber : null,
                    SerialId = c.SerialId,
                    SerialNumber = c.Serial != null ? c.Serial.SerialNumber : null,
                    SourceLocationId = c.SourceLocationId,
                    SourceLocationName = c.SourceLocation != null ? c.SourceLocation.Name : null,
                    AssemblyConsolidationLineId = c.AssemblyConsolidationLineId,
                },
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // As the production run service releases them: each kit produced accounts for its per-kit
        // need, taken from the earlier consumptions first (same-time ones do not count against
        // each other); the rest of a consumption is unallocated.
        foreach (var consumption in consumptions)
        {
            var record = consumption.Record;
            var allocatedTotal = perKit.GetValueOrDefault(record.ItemMasterId) * line.Produced;
            var consumedBefore = consumptions
                .Where(c => c.Record.ItemMasterId == record.ItemMasterId && c.CreatedDateTime < consumption.CreatedDateTime)
                .Sum(c => c.Record.Quantity);
            record.UnallocatedQuantity = record.Quantity - Math.Clamp(allocatedTotal - consumedBefore, 0, record.Quantity);
            record.IsDeletable = record.UnallocatedQuantity > 0;
        }

        var componentIds = perKit.Keys.ToList();
        var items = await _db.ItemMasters.AsNoTracking()
            .Where(im => componentIds.Contains(im.Id))
            .Select(im => new { im.Id, im.ItemNumber, im.ItemDescription, im.ImageUrl, im.RequireSerialNumber, im.RequireLotNumber })
            .ToDictionaryAsync(im => im.Id, cancellationToken)
            .ConfigureAwait(false);

        var cartSources = (await _db.AssemblyConsolidationLines.AsNoTracking()
            .Where(l => l.PickTicketLine.OrderLineId == line.OrderLineId
                        && l.CurrentCartId != null
                        && (cartId == null || l.CurrentCartId == cartId)
                        && componentIds.Contains(l.ItemMasterId))
            .OrderBy(l => l.CreatedDateTime)
            .Select(l => new
            {
                l.ItemMasterId,
                Source = new AssemblyCartSupplySource
                {
                    AssemblyConsolidationLineId = l.Id,
                    CartId = l.CurrentCartId,
                    CartLabel = l.CurrentCart.Label,
                    LotId = l.LotId,
                    LotNumber = l.Lot != null ? l.Lot.LotNumber : null,
                    SerialId = l.SerialId,
                    SerialNumber = l.Serial != null ? l.Serial.SerialNumber : null,
                    Quantity = l.Quantity - (l.Consumptions.Sum(c => (int?)c.Quantity) ?? 0),
                },
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false))
            .Where(x => x.Source.Quantity > 0)
            .ToList();

        var stationSources = workStationId is Guid stationId
            ? await _db.Inventories.AsNoTracking()
                .Where(i => i.Location != null
                            && i.Location.WorkStationId == stationId
                            && i.Quantity > 0
                            && componentIds.Contains(i.ItemMasterId))
                .OrderBy(i => i.Id)
                .Select(i => new
                {
                    i.ItemMasterId,
                    Source = new AssemblyStationStockSource
                    {
                        LocationId = i.LocationId!.Value,
                        LocationName = i.Location!.Name,
                        LotId = i.LotId,
                        LotNumber = i.Lot != null ? i.Lot.LotNumber : null,
                        Quantity = i.Quantity,
                    },
                })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false)
            : [];

        var aliases = await LoadAliasesAsync(componentIds, cancellationToken).ConfigureAwait(false);

        var inventory = new ProductionLineInventory
        {
            ProductionRunLineId = line.Id,
            ItemMasterId = line.ItemMasterId,
            ItemNumber = line.ItemNumber,
            ItemDescription = line.ItemDescription ?? string.Empty,
            ItemImageUrl = line.ImageUrl,
            Quantity = line.Quantity,
            ProducedQuantity = line.Produced,
            RequireSerialNumber = line.RequireSerialNumber,
            RequireLotNumber = line.RequireLotNumber,
            Consumptions = consumptions.Select(c => c.Record).ToList(),
        };

        foreach (var (itemMasterId, quantityPerKit) in perKit)
        {
            var item = items.GetValueOrDefault(itemMasterId);
            var itemConsumptions = inventory.Consumptions.Where(c => c.ItemMasterId == itemMasterId).ToList();
            inventory.Components.Add(new AssemblyComponentSupply
            {
                ItemMasterId = itemMasterId,
                ItemNumber = item?.ItemNumber ?? string.Empty,
                ItemDescription = item?.ItemDescription ?? string.Empty,
                ItemImageUrl = item?.ImageUrl,
                QuantityPerKit = quantityPerKit,
                RequiredQuantity = quantityPerKit * line.Quantity,
                ConsumedQuantity = itemConsumptions.Sum(c => c.Quantity),
                UnallocatedConsumedQuantity = itemConsumptions.Sum(c => c.UnallocatedQuantity),
                RequireSerialNumber = item?.RequireSerialNumber ?? false,
                RequireLotNumber = item?.RequireLotNumber ?? false,
                CartSources = cartSources.Where(s => s.ItemMasterId == itemMasterId).Select(s => s.Source).ToList(),
                StationSources = stationSources.Where(s => s.ItemMasterId == itemMasterId).Select(s => s.Source).ToList(),
                ItemAliases = aliases.GetValueOrDefault(itemMasterId) ?? [],
            });
        }

        return inventory;
    }

    /// <summary>
    /// Matches the trimmed number exactly.
    /// </summary>
    public async Task<ErrorOr<int>> ResolveSerialAsync(string serialNumber, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(serialNumber))
        {
            return AssemblyErrors.SerialScanRequired;
        }

        var number = serialNumber.Trim();
        var serialId = await _db.Serials.AsNoTracking()
            .Where(s => s.SerialNumber == number)
            .Select(s => (int?)s.Id)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        return serialId is int id ? id : AssemblyErrors.SerialNotFound(number);
    }

    /// <summary>
    /// An existing lot with the trimmed number is returned as it is; otherwise the lot is created
    /// with the scanned expiration date through the lot service.
    /// </summary>
    public async Task<ErrorOr<int>> ResolveOrCreateLotAsync(string lotNumber, DateTime? expirationDate, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(lotNumber))
        {
            return AssemblyErrors.LotNumberRequired;
        }

        var number = lotNumber.Trim();
        var lotId = await _db.Lots.AsNoTracking()
            .Where(l => l.LotNumber == number)
            .Select(l => (int?)l.Id)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);
        if (lotId is int id)
        {
            return id;
        }

        var created = await _lotService.CreateAsync(new AddOrUpdateLot { LotNumber = number, ExpirationDate = expirationDate }, "SYSTEM").ConfigureAwait(false);
        if (!created.IsError)
        {
            _logger.LogInformation("Created lot {LotId} ({LotNumber}) from an assembly scan.", created.Value, number);
        }

        return created;
    }

    /// <summary>
    /// Any run, whatever its status.
    /// </summary>
    public async Task<ErrorOr<AssemblyWorkItem>> GetProductionRunWorkItemAsync(Guid runId, CancellationToken cancellationToken = default)
    {
        var items = await BuildRunWorkItemsAsync([runId], cancellationToken).ConfigureAwait(false);
        return items.Count == 1 ? items[0] : AssemblyErrors.ProductionRunNotFound;
    }

    private IQueryable<Dom.Entities.ProductionRun> OpenRuns(Guid facilityId) =>
        _db.ProductionRuns.AsNoTracking()
            .Where(r => r.FacilityId == facilityId
                        && r.Status != ProductionRunStatus.Completed
                        && r.Status != ProductionRunStatus.Cancelled
                        && r.Status != ProductionRunStatus.OnHold);

    private IQueryable<Dom.Entities.WorkOrder> OpenWorkOrders(Guid facilityId) =>
        _db.WorkOrders.AsNoTracking()
            .Where(o => o.FacilityId == facilityId
                        && o.Status != OrderStatus.Complete
                        && o.Status != OrderStatus.OnHold);

    /// <summary>
    /// Runs in sequence and number order, each with its lines in line order; OrderNumber lists the
    /// work orders the lines build for.
    /// </summary>
    private async Task<List<AssemblyWorkItem>> BuildRunWorkItemsAsync(IReadOnlyCollection<Guid> runIds, CancellationToken cancellationToken)
    {
        if (runIds.Count == 0)
        {
            return [];
        }

        var runs = await _db.ProductionRuns.AsNoTracking()
            .Where(r => runIds.Contains(r.Id))
            .OrderBy(r => r.Sequence)
            .ThenBy(r => r.RunNumber)
            .Select(r => new { r.Id, r.ProductionRunNumber })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var lines = await _db.ProductionRunLines.AsNoTracking()
            .Where(l => runIds.Contains(l.ProductionRunId))
            .OrderBy(l => l.LineNumber)
            .Select(l => new
            {
                l.ProductionRunId,
                l.OrderLine.Order.OrderNumber,
                Kit = new AssemblyWorkItemKit
                {
                    OrderLineId = l.OrderLineId,
                    ProductionRunLineId = l.Id,
                    LineNumber = l.LineNumber,
                    ItemMasterId = l.ItemMasterId,
                    ItemNumber = l.ItemMaster!.ItemNumber,
                    ItemDescription = l.ItemMaster.ItemDescription ?? string.Empty,
                    ItemImageUrl = l.ItemMaster.ImageUrl,
                    Quantity = l.Quantity,
                    ProducedQuantity = l.Productions.Sum(p => (int?)p.Quantity) ?? 0,
                },
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var aliases = await LoadAliasesAsync(lines.Select(l => l.Kit.ItemMasterId).Distinct().ToList(), cancellationToken).ConfigureAwait(false);
        foreach (var line in lines)
        {
            line.Kit.ItemAliases = aliases.GetValueOrDefault(line.Kit.ItemMasterId) ?? [];
        }

        return runs.Select(r =>
        {
            var runLines = lines.Where(l => l.ProductionRunId == r.Id).ToList();
            return new AssemblyWorkItem
            {
                Id = r.Id,
                Number = r.ProductionRunNumber,
                OrderNumber = string.Join(", ", runLines.Select(l => l.OrderNumber).Distinct()),
                Kits = runLines.Select(l => l.Kit).ToList(),
            };
        }).ToList();
    }

    /// <summary>
    /// Work orders in sequence and number order with their kit lines (no run line id); a kit's
    /// ProducedQuantity counts what every run has produced for that order line.
    /// </summary>
    private async Task<List<AssemblyWorkItem>> BuildWorkOrderWorkItemsAsync(IReadOnlyCollection<Guid> workOrderIds, CancellationToken cancellationToken)
    {
        if (workOrderIds.Count == 0)
        {
            return [];
        }

        var orders = await _db.WorkOrders.AsNoTracking()
            .Where(o => workOrderIds.Contains(o.Id))
            .OrderBy(o => o.Sequence)
            .ThenBy(o => o.OrderNumber)
            .Select(o => new { o.Id, o.OrderNumber })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var kits = await _db.ItemOrderLines.AsNoTracking()
            .Where(l => workOrderIds.Contains(l.OrderId)
                        && l.ItemMasterId != null
                        && (l.FulfillmentTypeSnapshot == FulfillmentType.Kit
                            || l.FulfillmentTypeSnapshot == FulfillmentType.KitConfigurable))
            .OrderBy(l => l.LineNumber)
            .Select(l => new
            {
                l.OrderId,
                Kit = new AssemblyWorkItemKit
                {
                    OrderLineId = l.Id,
                    LineNumber = l.LineNumber,
                    ItemMasterId = l.ItemMasterId!.Value,
                    ItemNumber = l.ItemMaster.ItemNumber,
                    ItemDescription = l.ItemMaster.ItemDescription ?? string.Empty,
                    ItemImageUrl = l.ItemMaster.ImageUrl,
                    Quantity = l.Quantity,
                    ProducedQuantity = _db.AssemblyProductions
                        .Where(p => p.ProductionRunLine.OrderLineId == l.Id)
                        .Sum(p => (int?)p.Quantity) ?? 0,
                },
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var aliases = await LoadAliasesAsync(kits.Select(k => k.Kit.ItemMasterId).Distinct().ToList(), cancellationToken).ConfigureAwait(false);
        foreach (var kit in kits)
        {
            kit.Kit.ItemAliases = aliases.GetValueOrDefault(kit.Kit.ItemMasterId) ?? [];
        }

        return orders.Select(o => new AssemblyWorkItem
        {
            Id = o.Id,
            Number = o.OrderNumber,
            OrderNumber = o.OrderNumber,
            Kits = kits.Where(k => k.OrderId == o.Id).Select(k => k.Kit).ToList(),
        }).ToList();
    }

    /// <summary>
    /// The aliases of each item, with the pack quantity the item's metadata gives the alias (0
    /// without a metadata row).
    /// </summary>
    private async Task<Dictionary<int, List<FlatItemAlias>>> LoadAliasesAsync(IReadOnlyCollection<int> itemMasterIds, CancellationToken cancellationToken)
    {
        if (itemMasterIds.Count == 0)
        {
            return [];
        }

        var items = await _db.ItemMasters.AsNoTracking()
            .Where(im => itemMasterIds.Contains(im.Id))
            .Select(im => new { im.Id, Aliases = im.ItemAliases.Select(a => new { a.Id, a.Value }).ToList() })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Read apart and matched here: a per-alias lookup inside the query needs an APPLY, which
        // SQLite lacks.
        var quantities = await _db.ItemMetadata.AsNoTracking()
            .Where(m => itemMasterIds.Contains(m.ItemMasterId) && m.ItemAliasId != null)
            .Select(m => new { m.ItemMasterId, ItemAliasId = m.ItemAliasId!.Value, m.Quantity })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        return items.ToDictionary(im => im.Id, im => im.Aliases.Select(a => new FlatItemAlias
        {
            Id = a.Id,
            ItemId = im.Id,
            ItemMasterId = im.Id,
            Value = a.Value,
            Quantity = quantities.FirstOrDefault(m => m.ItemMasterId == im.Id && m.ItemAliasId == a.Id)?.Quantity ?? 0,
        }).ToList());
    }
}
