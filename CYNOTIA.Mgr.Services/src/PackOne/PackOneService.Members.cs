/*
 * Runs pack-one packing for a consolidation: assigning pick tickets to a cart type, shaping
 * per-item views, committing packs into shipping packages, closing and printing packages,
 * unpacking, cancelling, recording shorts and listing packages. Commit and complete-packout both
 * go through PackLineAsync. It checks the line's remaining quantity, finds or creates the package
 * and its fulfillment, records the pack and package item, refreshes the line status through
 * SetPackStatus and saves. Completion is read back through LineTotalsAsync, and
 * CloseOpenPackagesAsync closes the open packages before print callbacks run. Shorts are written
 * by the pack-short service and then pass through the same SetPackStatus rule. Each step saves the
 * shared context itself, so a multi-step call is not a single save.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.PackShorts;
using CYNOTIA.Mgr.Services.PackShorts.Models;
using CYNOTIA.Mgr.Services.Packing.Models;
using CYNOTIA.Mgr.Services.PackOne.Models;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.PackOne;

public partial class PackOneService : IPackOneService
{
    /// <summary>
    /// The context is shared by every method and saved after each pack, short or state change.
    /// </summary>
    private readonly ManagerContext _db;
    /// <summary>
    /// Pack-short service that records short quantities; only ApplyShortAsync calls it.
    /// </summary>
    private readonly IPackShortService _packShorts;

    public PackOneService(ManagerContext db, IPackShortService packShorts)
    {
        _db = db;
        _packShorts = packShorts;
    }

    public async Task<ErrorOr<Success>> AssignPickTicketsToPackOneCartTypeAsync(int cartTypeId, IEnumerable<Guid> pickTicketIds)
        => await SetCartTypeAsync(cartTypeId, pickTicketIds).ConfigureAwait(false);

    public async Task<ErrorOr<Success>> UnassignPickTicketsFromPackOneCartTypeAsync(IEnumerable<Guid> pickTicketIds)
        => await SetCartTypeAsync(null, pickTicketIds).ConfigureAwait(false);

    /// <summary>
    /// Assignment and unassignment share this path; a null cart type clears the assignment.
    /// </summary>
    private async Task<ErrorOr<Success>> SetCartTypeAsync(int? cartTypeId, IEnumerable<Guid> pickTicketIds)
    {
        // Duplicates are removed so the count check compares distinct ids: [a, a, b] becomes two
        // ids and needs two tickets.
        var ids = pickTicketIds.Distinct().ToList();
        var tickets = await _db.PickTickets.Where(pt => ids.Contains(pt.Id)).ToListAsync().ConfigureAwait(false);
        // When any id is missing nothing is changed, because the error returns before any ticket
        // is touched or saved.
        if (tickets.Count != ids.Count)
            return Error.NotFound("General.NotFound", "One or more pick tickets were not found.");
        foreach (var pt in tickets)
            pt.CartTypeId = cartTypeId;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>One PackOneOrder per item on the consolidation, with per-line quantities.</summary>
    internal static IEnumerable<PackOneOrder> BuildPackOneOrders(FulfillableConsolidation c, string? shipMethod, Guid? shipmentDetailsId, int printJobCount)
    {
        // Lines that are not FulfillableConsolidationLine are skipped. Grouping by ItemMasterId
        // turns two lines of item 7 with quantities 4 and 2 into one order with ExpectedQuantity
        // 6. Orders are yielded lazily, so the consolidation is read only when the sequence is
        // enumerated.
        var lines = c.Lines.OfType<FulfillableConsolidationLine>().ToList();
        foreach (var g in lines.GroupBy(l => l.ItemMasterId))
        {
            // Cart, item details and aliases are taken from the group's first line only.
            var first = g.First();
            var item = first.ItemMaster;
            // PackStatus reports the lowest enum value among the item's lines. The per-line
            // dictionaries are keyed by consolidation line id.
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
        // The pack goes into the given package, or into the open one when ShippingPackageId is
        // null, and it is saved before totals are read.
        var packed = await PackLineAsync(userId, deviceId, data.ConsolidationId, data.ShippingPackageId, data.ConsolidationLineId,
            data.Qty, data.LotNumber, data.SerialNumber,
            data.ShippingPackageLength, data.ShippingPackageWidth, data.ShippingPackageHeight, data.ShippingPackageWeight).ConfigureAwait(false);
        if (packed.IsError) return packed.Errors;
        var package = packed.Value;

        // Totals are re-read from the database after the save, so they include the pack just made.
        var lines = await LineTotalsAsync(data.ConsolidationId).ConfigureAwait(false);
        // Single succeeds because PackLineAsync has just found this line on this consolidation.
        var line = lines.Single(l => l.Id == data.ConsolidationLineId);
        // A line counts as done when packed plus shorted reaches its quantity; for example,
        // quantity 5 with 3 packed and 2 shorted is done.
        var isComplete = lines.All(l => l.Packed + l.Shorted >= l.Quantity);
        // Only a complete consolidation closes its open packages and runs the print callback.
        if (isComplete)
            await CloseOpenPackagesAsync(deviceId, data.ConsolidationId, printTrigger).ConfigureAwait(false);

        return new PackOnePackResult
        {
            IsPackedComplete = isComplete,
            ShippingPackageId = package.Id,
            FulfillmentId = package.OrderFulfillmentId,
            ConsolidationLineId = line.Id,
            LinePackedQuantity = line.Packed,
            LineExpectedQuantity = line.Quantity,
            ConsolidationPackedQuantity = lines.Sum(l => l.Packed),
            ConsolidationExpectedQuantity = lines.Sum(l => l.Quantity),
        };
    }

    public async Task<ErrorOr<Guid>> CompletePackOnePackoutAsync(int userId, int deviceId, PackOneCompletePackout data, Action<int, Guid>? printTrigger)
    {
        // An empty detail list is refused, which also guarantees that packageId is set before the
        // final return.
        if (data.Details.Count == 0)
            return Error.Validation("General.Validation", "At least one packout detail must be provided.");

        // The first detail picks or creates the package, and each later detail is packed into the
        // package returned for the one before it.
        Guid? packageId = null;
        foreach (var d in data.Details)
        {
            var packed = await PackLineAsync(userId, deviceId, data.ConsolidationId, packageId, d.ConsolidationLineId, d.Qty, d.LotNumber, d.SerialNumber,
                data.ShippingPackageLength, data.ShippingPackageWidth, data.ShippingPackageHeight, data.ShippingPackageWeight).ConfigureAwait(false);
            // Details packed before a failing one stay saved, and the packages are not closed on
            // this path.
            if (packed.IsError) return packed.Errors;
            packageId = packed.Value.Id;
        }

        // Unlike the single commit, the packout closes the open packages whether or not every line
        // is done.
        await CloseOpenPackagesAsync(deviceId, data.ConsolidationId, printTrigger).ConfigureAwait(false);
        return packageId!.Value;
    }

    /// <summary>
    /// Ordered, packed and shorted quantities for one line.
    /// </summary>
    private sealed record LineTotal(Guid Id, int Quantity, int Packed, int Shorted);

    /// <summary>
    /// The sums are computed in the database from saved rows; a line with no short counts 0
    /// shorted.
    /// </summary>
    private async Task<List<LineTotal>> LineTotalsAsync(Guid consolidationId)
        => await _db.FulfillableConsolidationLines.AsNoTracking()
            .Where(l => l.ConsolidationId == consolidationId)
            .Select(l => new LineTotal(l.Id, l.Quantity, l.Packs.Sum(p => p.Quantity), l.Short != null ? l.Short.ShortedQuantity : 0))
            .ToListAsync().ConfigureAwait(false);

    /// <summary>
    /// Packs qty of one consolidation line into the given package, or into the consolidation's open
    /// package (created, with a fulfillment when needed, if there is none).
    /// </summary>
    private async Task<ErrorOr<ShippingPackage>> PackLineAsync(int userId, int deviceId, Guid consolidationId, Guid? shippingPackageId,
        Guid consolidationLineId, int qty, string? lot, string? serial, decimal? length, decimal? width, decimal? height, decimal? weight)
    {
        // The line must belong to the given consolidation. Its packs and short are loaded to work
        // out how much is left.
        var line = await _db.FulfillableConsolidationLines
            .Include(l => l.Packs)
            .Include(l => l.Short)
            .FirstOrDefaultAsync(l => l.Id == consolidationLineId && l.ConsolidationId == consolidationId).ConfigureAwait(false);
        if (line is null)
            return Error.NotFound("General.NotFound", "Consolidation line not found.");

        int packedBefore = line.Packs.Sum(p => p.Quantity);
        int shorted = line.Short?.ShortedQuantity ?? 0;
        // Example: quantity 10 with 4 already packed and 1 shorted leaves 5, so qty must be
        // between 1 and 5.
        int remaining = line.Quantity - packedBefore - shorted;
        // Zero, negative and too-large quantities are refused before any package is looked up or
        // created.
        if (qty <= 0 || qty > remaining)
            return Error.Validation("General.Validation", $"Line {line.LineNumber} has {remaining} left to pack and can't take {qty}.");

        ShippingPackage? package;
        // An explicit package must exist and must still be open.
        if (shippingPackageId is Guid id)
        {
            package = await _db.ShippingPackages.FirstOrDefaultAsync(sp => sp.Id == id).ConfigureAwait(false);
            if (package is null)
                return Error.NotFound("General.NotFound", "Shipping package not found.");
            if (package.Status == ShippingPackageStatus.Closed)
                return Error.Conflict("General.Conflict", "Shipping package is closed.");
        }
        else
        {
            package = await _db.ShippingPackages
                .Where(sp => sp.OrderFulfillment.FulfillableConsolidationId == consolidationId && sp.Status == ShippingPackageStatus.Open)
                .OrderBy(sp => sp.PackageNumber)
                .FirstOrDefaultAsync().ConfigureAwait(false);
            // With no open package on the consolidation, a new one is made under the
            // consolidation's first fulfillment by FulfillmentNumber that is not Complete.
            if (package is null)
            {
                var consolidation = await _db.FulfillableConsolidations
                    .Include(c => c.OrderFulfillments).ThenInclude(of => of.ShippingPackages)
                    .FirstAsync(c => c.Id == consolidationId).ConfigureAwait(false);
                var fulfillment = consolidation.OrderFulfillments
                    .Where(of => of.Status != OrderFulfillmentStatus.Complete)
                    .OrderBy(of => of.FulfillmentNumber)
                    .FirstOrDefault();
                if (fulfillment is null)
                {
                    // Fulfillment numbers count across the whole order. An order with 2
                    // fulfillments gets number 3, named with the consolidation number followed by
                    // -OF-3.
                    int number = await _db.OrderFulfillments.CountAsync(of => of.OrderId == consolidation.OrderId).ConfigureAwait(false) + 1;
                    fulfillment = new OrderFulfillment
                    {
                        OrderId = consolidation.OrderId,
                        FulfillableConsolidationId = consolidation.Id,
                        FulfillmentNumber = number,
                        OrderFulfillmentNumber = $"{consolidation.PickTicketConsolidationNumber}-OF-{number}",
                        Status = OrderFulfillmentStatus.InProgress,
                    };
                    _db.OrderFulfillments.Add(fulfillment);
                }
                package = new ShippingPackage
                {
                    OrderFulfillment = fulfillment,
                    PackageNumber = consolidation.OrderFulfillments.Sum(of => of.ShippingPackages.Count) + 1,
                    Status = ShippingPackageStatus.Open,
                    IsActive = true,
                };
                // The package number is one more than the count of packages already on the
                // consolidation's fulfillments: 3 existing packages give number 4.
                _db.ShippingPackages.Add(package);
            }
        }

        // Dimensions and weight are overwritten only when supplied, and the weight goes to
        // NetWeight.
        if (length is decimal l) package.Length = l;
        if (width is decimal w) package.Width = w;
        if (height is decimal h) package.Height = h;
        if (weight is decimal wt) package.NetWeight = wt;

        var now = DateTime.UtcNow;
        // Each call adds one Pack and one ShippingPackageItem of the same quantity, so the two
        // stay paired and UnpackCoreAsync removes both.
        line.Packs.Add(new Pack
        {
            Quantity = qty,
            LpnNumber = string.Empty,
            FulfillableConsolidationLineId = line.Id,
            ShippingPackage = package,
            UserId = userId,
            DeviceId = deviceId,
        });
        _db.Add(new ShippingPackageItem
        {
            Quantity = qty,
            LotNumber = lot,
            SerialNumber = serial,
            ShippingPackage = package,
            FulfillableConsolidationLineId = line.Id,
        });
        // The start time is set on the first pack only and kept on later ones.
        line.PackingStartedUtc ??= now;
        // Status uses the new packed total, so packing the last 5 of 10 with nothing shorted marks
        // the line Packed.
        SetPackStatus(line, packedBefore + qty, shorted, now);

        // One save writes the pack, the item and any new package and fulfillment together.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return package;
    }

    /// <summary>
    /// Status rule shared by packing and shorting. Packed plus shorted at or above the quantity
    /// completes the line, as PackedWithShortPacks when anything is shorted. Otherwise the line is
    /// PartiallyPacked when anything is counted and NotPacked when nothing is. For example,
    /// quantity 10 with 7 packed and 3 shorted gives PackedWithShortPacks.
    /// </summary>
    private static void SetPackStatus(FulfillableConsolidationLine line, int packed, int shorted, DateTime now)
    {
        if (packed + shorted >= line.Quantity)
        {
            line.PackStatus = shorted > 0 ? PackStatus.PackedWithShortPacks : PackStatus.Packed;
            line.PackingCompletedUtc = now;
        }
        else
        {
            // The completion time is left as it is on this branch.
            line.PackStatus = packed + shorted > 0 ? PackStatus.PartiallyPacked : PackStatus.NotPacked;
        }
    }

    /// <summary>Closes the consolidation's open packages, and hands each to printTrigger with the device id.</summary>
    private async Task CloseOpenPackagesAsync(int deviceId, Guid consolidationId, Action<int, Guid>? printTrigger)
    {
        var open = await _db.ShippingPackages
            .Where(sp => sp.OrderFulfillment.FulfillableConsolidationId == consolidationId && sp.Status == ShippingPackageStatus.Open)
            .ToListAsync().ConfigureAwait(false);
        foreach (var sp in open)
        {
            sp.Status = ShippingPackageStatus.Closed;
            sp.IsActive = false;
        }
        // Packages are saved as closed before the callback runs, and the callback runs only once
        // the save succeeds.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        if (printTrigger is not null)
            foreach (var sp in open)
                printTrigger(deviceId, sp.Id);
    }

    public Task<ErrorOr<Guid>> UnpackPackOneConsolidationAsync(int userId, int deviceId, Guid consolidationId)
        => UnpackCoreAsync(consolidationId);

    public Task<ErrorOr<Guid>> UnpackForBatchRemovalAsync(int userId, Guid consolidationId)
        => UnpackCoreAsync(consolidationId);

    /// <summary>Removes packs, package items and packages, and returns the lines to NotPacked.</summary>
    private async Task<ErrorOr<Guid>> UnpackCoreAsync(Guid consolidationId)
    {
        // Lines with their packs and package items, and fulfillments with their packages, are
        // loaded so that all can be removed in one save.
        var consolidation = await _db.FulfillableConsolidations
            .Include(c => c.Lines).ThenInclude(l => ((FulfillableConsolidationLine)l).Packs)
            .Include(c => c.Lines).ThenInclude(l => ((FulfillableConsolidationLine)l).ShippingPackageItems)
            .Include(c => c.OrderFulfillments).ThenInclude(of => of.ShippingPackages)
            .FirstOrDefaultAsync(c => c.Id == consolidationId).ConfigureAwait(false);
        if (consolidation is null)
            return Error.NotFound("General.NotFound", "Consolidation not found.");

        foreach (var line in consolidation.Lines.OfType<FulfillableConsolidationLine>())
        {
            // Package items and packs are removed before the packages they point at;
            // PackingStartedUtc is kept.
            _db.RemoveRange(line.ShippingPackageItems);
            _db.RemoveRange(line.Packs);
            line.PackStatus = PackStatus.NotPacked;
            line.PackingCompletedUtc = null;
        }
        // The fulfillments themselves stay; only their packages are removed.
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
        // Any committed pack blocks the cancel, and UnpackCoreAsync is the path that clears the
        // packs first.
        if (consolidation.Lines.OfType<FulfillableConsolidationLine>().Any(l => l.Packs.Count > 0))
            return Error.Conflict("General.Conflict", "Consolidation already has committed packs; unpack it first.");

        // Only the status changes; lines and fulfillments are left as they are.
        consolidation.Status = PickTicketConsolidationStatus.Cancelled;
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<PackingShippingPackagesResponse>> RecordPackOneProblemPickAsync(int deviceId, int userId, Guid consolidationLineId, int pickedQty, int quantity, int reasonCodeId, string? notes)
    {
        var consolidationId = await _db.FulfillableConsolidationLines.AsNoTracking()
            .Where(l => l.Id == consolidationLineId).Select(l => (Guid?)l.ConsolidationId)
            .FirstOrDefaultAsync().ConfigureAwait(false);
        if (consolidationId is null)
            return Error.NotFound("General.NotFound", "Consolidation line not found.");

        // The short is what was expected minus what was picked: quantity 5 with 3 picked shorts 2.
        var applied = await ApplyShortAsync(userId, consolidationId.Value, consolidationLineId, quantity - pickedQty, reasonCodeId).ConfigureAwait(false);
        if (applied.IsError) return applied.Errors;

        // Packages are listed after the short is saved, so the response shows the current state.
        var packages = await GetShippingPackagesAsync(consolidationId.Value).ConfigureAwait(false);
        if (packages.IsError) return packages.Errors;
        return new PackingShippingPackagesResponse
        {
            IsPackedComplete = await IsPackedCompleteAsync(consolidationId.Value).ConfigureAwait(false),
            ShippingPackages = packages.Value,
        };
    }

    public async Task<ErrorOr<PackOneProblemPicksBatchResult>> RecordPackOneProblemPicksAsync(int userId, int deviceId, RecordPackOneProblemPicksData data)
    {
        var result = new PackOneProblemPicksBatchResult();
        // Entries are applied one by one and each one saves on its own. A failing entry is
        // reported in its outcome, and the rest still run.
        foreach (var entry in data.Entries)
        {
            // As in the single call, the short is expected minus counted: 6 expected and 4 counted
            // shorts 2.
            var applied = await ApplyShortAsync(userId, data.ConsolidationId, entry.ConsolidationLineId, entry.ExpectedQuantity - entry.Quantity, data.ReasonCodeId).ConfigureAwait(false);
            result.Outcomes.Add(new PackOneProblemPickOutcome
            {
                EntryId = entry.EntryId,
                ConsolidationLineId = entry.ConsolidationLineId,
                Success = !applied.IsError,
                Errors = applied.IsError ? applied.Errors : [],
            });
        }
        // Completion is read after all entries, so it reflects only the ones that succeeded.
        result.IsPackedComplete = await IsPackedCompleteAsync(data.ConsolidationId).ConfigureAwait(false);
        return result;
    }

    /// <summary>Records the short through the pack-short service, then refreshes the line's pack status.</summary>
    private async Task<ErrorOr<Success>> ApplyShortAsync(int userId, Guid consolidationId, Guid consolidationLineId, int shortQty, int reasonCodeId)
    {
        var applied = await _packShorts.ApplyPackShortsAsync(new ApplyPackShortsData
        {
            ConsolidationId = consolidationId,
            ReasonCodeId = reasonCodeId,
            UserId = userId,
            Shorts = [new PackShortEntry { ConsolidationLineId = consolidationLineId, ShortedQuantity = shortQty }],
        }).ConfigureAwait(false);
        if (applied.IsError) return applied.Errors;

        // The line is read after the pack-short service has run, and its status is recomputed from
        // its packs and short.
        var line = await _db.FulfillableConsolidationLines.Include(l => l.Packs).Include(l => l.Short)
            .FirstAsync(l => l.Id == consolidationLineId).ConfigureAwait(false);
        SetPackStatus(line, line.Packs.Sum(p => p.Quantity), line.Short?.ShortedQuantity ?? 0, DateTime.UtcNow);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// A consolidation with no lines counts as complete, since All over an empty list is true.
    /// </summary>
    private async Task<bool> IsPackedCompleteAsync(Guid consolidationId)
        => (await LineTotalsAsync(consolidationId).ConfigureAwait(false)).All(l => l.Packed + l.Shorted >= l.Quantity);

    public async Task<ErrorOr<List<PackingShippingPackage>>> GetShippingPackagesAsync(Guid consolidationId)
    {
        // The existence check separates a missing consolidation (NotFound) from one that has no
        // packages yet (an empty list).
        if (!await _db.FulfillableConsolidations.AnyAsync(c => c.Id == consolidationId).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", "Consolidation not found.");

        // Packages come back untracked in PackageNumber order, with each item's line and item
        // master for the display fields.
        var packages = await _db.ShippingPackages.AsNoTracking()
            .Where(sp => sp.OrderFulfillment.FulfillableConsolidationId == consolidationId)
            .Include(sp => sp.ShippingPackageItems).ThenInclude(i => i.FulfillableConsolidationLine).ThenInclude(l => l.ItemMaster)
            .OrderBy(sp => sp.PackageNumber)
            .ToListAsync().ConfigureAwait(false);

        // Total cube is length times width times height, and total weight is net plus tare.
        // Missing item texts become empty strings.
        return packages.Select(sp => new PackingShippingPackage
        {
            Id = sp.Id,
            PackageNumber = sp.PackageNumber,
            Label = sp.Label,
            Length = sp.Length,
            Width = sp.Width,
            Height = sp.Height,
            Status = (int)sp.Status,
            IsActive = sp.IsActive,
            TotalCube = sp.Length * sp.Width * sp.Height,
            TotalWeight = sp.NetWeight + sp.TareWeight,
            ShippingPackageItems = sp.ShippingPackageItems.Select(i => new PackingShippingPackageItem
            {
                Id = i.Id,
                ShippingPackageId = sp.Id,
                FulfillableConsolidationLineId = i.FulfillableConsolidationLineId,
                ItemId = i.FulfillableConsolidationLine.ItemMasterId,
                ItemNumber = i.FulfillableConsolidationLine.ItemMaster.ItemNumber ?? string.Empty,
                ItemDescription = i.FulfillableConsolidationLine.ItemMaster.ItemDescription ?? string.Empty,
                ImageUrl = i.FulfillableConsolidationLine.ItemMaster.ImageUrl ?? string.Empty,
                Quantity = i.Quantity,
                LotNumber = i.LotNumber ?? string.Empty,
                SerialNumber = i.SerialNumber ?? string.Empty,
                DetailNote = string.Empty,
            }).ToList(),
        }).ToList();
    }
}
