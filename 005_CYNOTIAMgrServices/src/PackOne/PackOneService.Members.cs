using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Packing;
using CYNOTIA.Mgr.Services.Packing.Models;
using CYNOTIA.Mgr.Services.PackOne.Models;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.PackOne;

public partial class PackOneService : IPackOneService
{
    private readonly ManagerContext _db;
    private readonly IPackingService _packing;

    public PackOneService(ManagerContext db, IPackingService packing)
    {
        _db = db;
        _packing = packing;
    }

    public async Task<ErrorOr<Success>> AssignPickTicketsToPackOneCartTypeAsync(int cartTypeId, IEnumerable<Guid> pickTicketIds)
        => await SetCartTypeAsync(cartTypeId, pickTicketIds).ConfigureAwait(false);

    public async Task<ErrorOr<Success>> UnassignPickTicketsFromPackOneCartTypeAsync(IEnumerable<Guid> pickTicketIds)
        => await SetCartTypeAsync(null, pickTicketIds).ConfigureAwait(false);

    private async Task<ErrorOr<Success>> SetCartTypeAsync(int? cartTypeId, IEnumerable<Guid> pickTicketIds)
    {
        var ids = pickTicketIds.Distinct().ToList();
        var tickets = await _db.PickTickets.Where(pt => ids.Contains(pt.Id)).ToListAsync().ConfigureAwait(false);
        if (tickets.Count != ids.Count)
            return Error.NotFound("General.NotFound", "One or more pick tickets were not found.");
        foreach (var pt in tickets)
            pt.CartTypeId = cartTypeId;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>One PackOneOrder per item on the consolidation, with per-line quantities.</summary>
    private static IEnumerable<PackOneOrder> BuildPackOneOrders(FulfillableConsolidation c, string? shipMethod, Guid? shipmentDetailsId, int printJobCount)
    {
        var lines = c.Lines.OfType<FulfillableConsolidationLine>().ToList();
        foreach (var g in lines.GroupBy(l => l.ItemMasterId))
        {
            var first = g.First();
            var item = first.ItemMaster;
            yield return new PackOneOrder
            {
                ConsolidationId = c.Id,
                OrderId = c.OrderId,
                OrderNumber = c.Order?.OrderNumber ?? string.Empty,
                ConsolidationNumber = c.PickTicketConsolidationNumber,
                ConsolidationBarcode = c.PickTicketConsolidationNumber,
                ConsolidationNotes = c.Notes,
                ConsolidationStatus = (int)c.Status,
                CartId = first.CurrentCartId,
                CartLabel = first.CurrentCart?.Label,
                ItemId = g.Key,
                ItemNumber = item?.ItemNumber ?? string.Empty,
                ItemDescription = item?.ItemDescription ?? string.Empty,
                ItemImageUrl = item?.ImageUrl,
                ItemRequiresLot = item?.RequireLotNumber ?? false,
                ItemRequiresSerial = item?.RequireSerialNumber ?? false,
                PackedQuantity = g.Sum(l => l.Packs.Sum(p => p.Quantity)),
                ExpectedQuantity = g.Sum(l => l.Quantity),
                ShortedQuantity = g.Sum(l => l.Short?.ShortedQuantity ?? 0),
                PackStatus = (int)g.Min(l => l.PackStatus),
                ShippingMethod = shipMethod,
                ShipmentDetailsId = shipmentDetailsId,
                PrintMessageCount = printJobCount,
                PackedQtyByConsolidationLine = g.ToDictionary(l => l.Id, l => l.Packs.Sum(p => p.Quantity)),
                ExpectedQtyByConsolidationLine = g.ToDictionary(l => l.Id, l => l.Quantity),
                ShortedQtyByConsolidationLine = g.ToDictionary(l => l.Id, l => l.Short?.ShortedQuantity ?? 0),
                ItemAliases = item?.ItemAliases.Select(ia => new FlatItemAlias { Id = ia.Id, ItemMasterId = g.Key, Value = ia.Value }).ToList() ?? [],
            };
        }
    }

    public async Task<ErrorOr<PackOnePackResult>> CommitPackOnePackAsync(int userId, int deviceId, PackOnePackData data, Action<int, Guid>? printTrigger)
    {
        Guid packageId;
        if (data.ShippingPackageId is Guid given)
            packageId = given;
        else
        {
            var created = await _packing.CreateShippingPackageAsync(data.ConsolidationId, deviceId).ConfigureAwait(false);
            if (created.IsError) return created.Errors;
            packageId = created.Value.OrderByDescending(p => p.PackageNumber).First().Id;
        }

        var packed = await _packing.PackConsolidationLinesAsync(deviceId, userId, packageId,
            [new PackConsolidationLineRequest { ConsolidationLineId = data.ConsolidationLineId, QuantityToPack = data.Qty, LotNumber = data.LotNumber, SerialNumber = data.SerialNumber }])
            .ConfigureAwait(false);
        if (packed.IsError) return packed.Errors;

        var lines = await _db.FulfillableConsolidationLines.AsNoTracking()
            .Where(l => l.ConsolidationId == data.ConsolidationId)
            .Select(l => new { l.Id, l.Quantity, l.PackStatus, Packed = l.Packs.Sum(p => p.Quantity) })
            .ToListAsync().ConfigureAwait(false);
        var line = lines.FirstOrDefault(l => l.Id == data.ConsolidationLineId);
        if (line is null)
            return Error.NotFound("General.NotFound", "Consolidation line not found.");

        var isComplete = lines.All(l => l.Packed >= l.Quantity);
        if (isComplete && printTrigger is not null)
        {
            var closed = await _packing.CloseAllShippingPackagesAsync(deviceId, userId, data.ConsolidationId, printTrigger).ConfigureAwait(false);
            if (closed.IsError) return closed.Errors;
        }

        var fulfillmentId = await _db.ShippingPackages.AsNoTracking().Where(sp => sp.Id == packageId)
            .Select(sp => (Guid?)sp.OrderFulfillmentId).FirstOrDefaultAsync().ConfigureAwait(false);

        return new PackOnePackResult
        {
            IsPackedComplete = isComplete,
            ShippingPackageId = packageId,
            FulfillmentId = fulfillmentId,
            ConsolidationLineId = line.Id,
            LinePackedQuantity = line.Packed,
            LineExpectedQuantity = line.Quantity,
            ConsolidationPackedQuantity = lines.Sum(l => l.Packed),
            ConsolidationExpectedQuantity = lines.Sum(l => l.Quantity),
        };
    }

    public async Task<ErrorOr<Guid>> CompletePackOnePackoutAsync(int userId, int deviceId, PackOneCompletePackout data, Action<int, Guid>? printTrigger)
    {
        var created = await _packing.CreateShippingPackageAsync(data.ConsolidationId, deviceId).ConfigureAwait(false);
        if (created.IsError) return created.Errors;
        var packageId = created.Value.OrderByDescending(p => p.PackageNumber).First().Id;

        var requests = data.Details.Select(d => new PackConsolidationLineRequest
        {
            ConsolidationLineId = d.ConsolidationLineId, QuantityToPack = d.Qty, LotNumber = d.LotNumber, SerialNumber = d.SerialNumber,
        }).ToList();
        var packed = await _packing.PackConsolidationLinesAsync(deviceId, userId, packageId, requests).ConfigureAwait(false);
        if (packed.IsError) return packed.Errors;

        if (data.ShippingPackageWeight is decimal weight)
        {
            var w = await _packing.UpdateShippingPackageWeightAsync(packageId, weight).ConfigureAwait(false);
            if (w.IsError) return w.Errors;
        }

        var closed = await _packing.CloseAllShippingPackagesAsync(deviceId, userId, data.ConsolidationId, printTrigger ?? ((_, _) => { })).ConfigureAwait(false);
        if (closed.IsError) return closed.Errors;
        return packageId;
    }

    public Task<ErrorOr<Guid>> UnpackPackOneConsolidationAsync(int userId, int deviceId, Guid consolidationId)
        => UnpackCoreAsync(consolidationId);

    public Task<ErrorOr<Guid>> UnpackForBatchRemovalAsync(int userId, Guid consolidationId)
        => UnpackCoreAsync(consolidationId);

    /// <summary>Removes packs, package items and packages, and returns the lines to NotPacked.</summary>
    private async Task<ErrorOr<Guid>> UnpackCoreAsync(Guid consolidationId)
    {
        var consolidation = await _db.FulfillableConsolidations
            .Include(c => c.Lines).ThenInclude(l => ((FulfillableConsolidationLine)l).Packs)
            .Include(c => c.Lines).ThenInclude(l => ((FulfillableConsolidationLine)l).ShippingPackageItems)
            .Include(c => c.OrderFulfillments).ThenInclude(of => of.ShippingPackages)
            .FirstOrDefaultAsync(c => c.Id == consolidationId).ConfigureAwait(false);
        if (consolidation is null)
            return Error.NotFound("General.NotFound", "Consolidation not found.");

        foreach (var line in consolidation.Lines.OfType<FulfillableConsolidationLine>())
        {
            _db.RemoveRange(line.ShippingPackageItems);
            _db.RemoveRange(line.Packs);
            line.PackStatus = PackStatus.NotPacked;
            line.PackingCompletedUtc = null;
        }
        foreach (var of in consolidation.OrderFulfillments)
            _db.RemoveRange(of.ShippingPackages);

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return consolidation.Id;
    }

    public async Task<ErrorOr<Success>> CancelConsolidationAsync(int userId, Guid consolidationId, CancellationToken cancellationToken = default)
    {
        var consolidation = await _db.FulfillableConsolidations
            .Include(c => c.Lines).ThenInclude(l => ((FulfillableConsolidationLine)l).Packs)
            .FirstOrDefaultAsync(c => c.Id == consolidationId, cancellationToken).ConfigureAwait(false);
        if (consolidation is null)
            return Error.NotFound("General.NotFound", "Consolidation not found.");
        if (consolidation.Lines.OfType<FulfillableConsolidationLine>().Any(l => l.PackStatus == PackStatus.Packed))
            return Error.Conflict("General.Conflict", "Consolidation is already committed.");

        consolidation.Status = PickTicketConsolidationStatus.Cancelled;
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    public Task<ErrorOr<PackingShippingPackagesResponse>> RecordPackOneProblemPickAsync(int deviceId, int userId, Guid consolidationLineId, int pickedQty, int quantity, int reasonCodeId, string? notes)
        => _packing.RecordPackingProblemPickAsync(deviceId, userId, consolidationLineId, pickedQty, quantity, reasonCodeId, notes);

    public async Task<ErrorOr<PackOneProblemPicksBatchResult>> RecordPackOneProblemPicksAsync(int userId, int deviceId, RecordPackOneProblemPicksData data)
    {
        var result = await _packing.RecordPackingProblemPicksAsync(userId, deviceId, new RecordPackingProblemPicksData
        {
            ConsolidationId = data.ConsolidationId,
            ReasonCodeId = data.ReasonCodeId,
            Notes = data.Notes,
            Entries = data.Entries.Select(e => new RecordPackingProblemPickEntry
            {
                EntryId = e.EntryId, ConsolidationLineId = e.ConsolidationLineId, ExpectedQuantity = e.ExpectedQuantity, Quantity = e.Quantity,
            }).ToList(),
        }).ConfigureAwait(false);
        if (result.IsError) return result.Errors;

        return new PackOneProblemPicksBatchResult
        {
            IsPackedComplete = result.Value.IsPackedComplete,
            Outcomes = result.Value.Outcomes.Select(o => new PackOneProblemPickOutcome
            {
                EntryId = o.EntryId, ConsolidationLineId = o.ConsolidationLineId, Success = o.Success, Errors = o.Errors,
            }).ToList(),
        };
    }

    public async Task<ErrorOr<List<PackingShippingPackage>>> GetShippingPackagesAsync(Guid consolidationId)
    {
        var result = await _packing.GetAllShippingPackagesForConsolidationAsync(consolidationId).ConfigureAwait(false);
        if (result.IsError) return result.Errors;
        return result.Value.ShippingPackages;
    }
}
