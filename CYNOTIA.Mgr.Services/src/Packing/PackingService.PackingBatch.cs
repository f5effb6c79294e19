using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
#if PICK_METHOD_ASSIGNMENT_PACKING
using CYNOTIA.Mgr.Dom.Extensions;
using CYNOTIA.Mgr.Services.Abst.Packing;
#endif

namespace CYNOTIA.Mgr.Services.Packing;

public partial class PackingService : IPackingService
{
    public async Task<ErrorOr<Guid>> EnsureOpenFulfillmentAsync(Guid consolidationId, bool singlePackagePerFulfillment)
    {
        // Only fulfillments neither Complete nor OnHold count as open; ordering by package count
        // picks the emptiest one, so an open fulfillment with zero packages is reused before one
        // that already holds packages.
        var existingOpenFulfillment = await _db.OrderFulfillments
            .Where(of => of.FulfillableConsolidationId == consolidationId
                         && of.Status != OrderFulfillmentStatus.Complete
                         && of.Status != OrderFulfillmentStatus.OnHold)
            .Select(of => new { of.Id, PackageCount = of.ShippingPackages.Count })
            .OrderBy(of => of.PackageCount)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        // In single-package mode an open fulfillment that already has a package is treated as
        // full: it is closed and a fresh one is obtained. A fulfillment with zero packages is
        // returned as is.
        if (existingOpenFulfillment != null && singlePackagePerFulfillment && existingOpenFulfillment.PackageCount > 0)
        {
            // ExecuteUpdateAsync writes straight to the database and skips the change tracker, so
            // any tracked copy of this fulfillment in the context keeps its old status.
            await _db.OrderFulfillments
                .Where(of => of.Id == existingOpenFulfillment.Id)
                .ExecuteUpdateAsync(x => x
                    .SetProperty(of => of.Status, OrderFulfillmentStatus.Complete)
                    .SetProperty(of => of.CompletedUtc, DateTime.UtcNow))
                .ConfigureAwait(false);

            // The emptiest open fulfillment was just closed, so this asks the consolidation
            // service for the open fulfillment after the close rather than reusing the one found
            // above.
            return await _fulfillableConsolidationService.EnsureOpenFulfillmentAsync(consolidationId)
                .ConfigureAwait(false);
        }

        return existingOpenFulfillment != null
            ? existingOpenFulfillment.Id
            : await _fulfillableConsolidationService.EnsureOpenFulfillmentAsync(consolidationId)
                .ConfigureAwait(false);
    }

    /// <summary>
    /// Checks only hold states; a package id with no matching row is not an error here and passes
    /// as packable.
    /// </summary>
    public async Task<ErrorOr<Success>> ValidateCanPackAsync(Guid shippingPackageId)
    {
        var check = await _db.ShippingPackages
            .AsNoTracking()
            .Where(sp => sp.Id == shippingPackageId)
            .Select(sp => new
            {
                FulfillmentOnHold = sp.OrderFulfillment.Status == OrderFulfillmentStatus.OnHold,
                ConsolidationOnHold = sp.OrderFulfillment.FulfillableConsolidation.Status == PickTicketConsolidationStatus.OnHold
            })
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (check == null)
            return Result.Success;

        // The consolidation hold is checked first, so when both are on hold the consolidation
        // error is the one returned.
        if (check.ConsolidationOnHold)
            return Error.Conflict("Packing.ConsolidationOnHold", "This consolidation is on hold and can't be packed.");

        if (check.FulfillmentOnHold)
            return Error.Conflict("Packing.FulfillmentOnHold",
                "This package's fulfillment is on hold and can't be worked.");

        return Result.Success;
    }

#if PICK_METHOD_ASSIGNMENT_PACKING
    /// <summary>
    /// Packs the batch in two passes: first per consolidation for consolidate-style pick lines,
    /// then per pick ticket for located, non-consolidate lines. Returns true unless ensuring a
    /// fulfillment fails in the first pass; pack and item failures are only logged.
    /// </summary>
    public async Task<ErrorOr<bool>> ProcessPackingBatch(
        Guid batchId,
        bool packOneEnabled,
        string? updatedBy,
        List<Guid> consolidationIds,
        List<Guid> pickTicketIds)
    {
        var assignments = await _db.PickMethodAssignments
            .AsNoTracking()
            .Where(pma => pma.PackingStatus == OperationStatus.Packing && pma.BatchId == batchId)
            .Select(pma => new
            {
                pma.PickMethodId,
                pma.FulfillableConsolidationId,
                pma.PickTicketId,
                pma.Status,
                pma.AutoPacking
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // With pack-one enabled, assignments whose own Status is neither Picking nor Packing are
        // left out of both passes.
        var packableAssignments = packOneEnabled
            ? assignments.Where(a => a.Status == OperationStatus.Picking || a.Status == OperationStatus.Packing)
                .ToList()
            : assignments;

        foreach (var consolidationId in consolidationIds)
        {
            var consolidationAssignments = packableAssignments
                .Where(a => a.FulfillableConsolidationId == consolidationId)
                .ToList();
            if (consolidationAssignments.Count == 0)
                continue;

            // Any assignment with a non-parcel pick method makes the consolidation share one
            // fulfillment across packages; an all-parcel or method-less set gets one package per
            // fulfillment.
            var consolidatePack = consolidationAssignments
                .Any(a => a.PickMethodId.HasValue && a.PickMethodId.Value != PickMethod.Parcel.Id);

            var ensureFulfillment = await EnsureOpenFulfillmentAsync(consolidationId, consolidatePack == false)
                .ConfigureAwait(false);
            if (ensureFulfillment.IsError == false)
            {
                _logger.LogInformation("Consolidated package: {ConsolidationId} and fulfillment: {FulfillmentId}",
                    consolidationId, ensureFulfillment.Value);
            }
            else
            {
                _logger.LogError("Failed to ensure open fulfillment for consolidation: {ConsolidationId}",
                    consolidationId);

                // This is the only failure that stops the whole batch; consolidations already
                // handled stay packed.
                return ensureFulfillment.Errors;
            }

            // The fulfillment id is read again rather than taken from ensureFulfillment, so
            // packing uses whatever the consolidation service reports as open now.
            var fulfillment = await _fulfillableConsolidationService.GetOpenFulfillmentIdAsync(consolidationId)
                .ConfigureAwait(false);

            var consolidationPickTicketIds = consolidationAssignments
                .Select(a => a.PickTicketId)
                .ToList();

            // These lines are exactly the complement of the per-ticket pass at 197, so each pick
            // line is counted in only one pass. Result is ticket id -> pick method id -> summed
            // picked quantity; for example two Consolidate lines of 3 and 4 on one ticket give 7.
            var consolidationPickLinesByPickMethod = await _db.PickLines
                .AsNoTracking()
                .Where(pl => consolidationPickTicketIds.Contains(pl.PickTicketId))
                .Where(pl => pl.PickMethodId == PickMethod.Consolidate.Id || pl.AllocateInLocationId == null)
                .Select(pl => new { pl.PickTicketId, pl.PickMethodId, pl.FulfillableQuantityPicked })
                .GroupBy(pl => pl.PickTicketId)
                .ToDictionaryAsync(g => g.Key, g => g.GroupBy(p => p.PickMethodId)
                    .ToDictionary(w => w.Key, w => w.Sum(p => p.FulfillableQuantityPicked)))
                .ConfigureAwait(false);

            foreach (var consolidationAssignment in consolidationAssignments)
            {
                // One package per fulfillment: close a fulfillment that already holds a package
                // and move on to a fresh open one before packing the next assignment.
                if (consolidatePack == false)
                {
                    var nextFulfillment = await EnsureOpenFulfillmentAsync(consolidationId, true)
                        .ConfigureAwait(false);
                    if (nextFulfillment.IsError)
                    {
                        _logger.LogError("Failed to ensure open fulfillment for consolidation: {ConsolidationId}",
                            consolidationId);
                        return nextFulfillment.Errors;
                    }

                    fulfillment = await _fulfillableConsolidationService.GetOpenFulfillmentIdAsync(consolidationId)
                        .ConfigureAwait(false);
                }

                Guid completedPackageId;

                // The pick ticket id is used as the package id passed to Pack.
                Guid packageId = consolidationAssignment.PickTicketId;
                
                var packResult = await _shippingPackageService.Pack(fulfillment, packageId, updatedBy)
                    .ConfigureAwait(false);
                if (packResult.IsError == false)
                {
                    _logger.LogInformation("Packing package (from fulfillment: {FulfillmentId}) {PackageId}",
                        packResult.Value, packageId);
                    completedPackageId = packResult.Value;
                }
                else
                {
                    _logger.LogCritical("Failed to pack shipping package: {PackageId}", packageId);
                    continue;
                }

                // A packed package with no matching pick lines gets no shipping items.
                consolidationPickLinesByPickMethod.TryGetValue(consolidationAssignment.PickTicketId, out var consolidationAmounts);
                if (consolidationAmounts == null || consolidationAmounts.Count == 0)
                    continue;

                foreach (var (pickMethodId, quantityPicked) in consolidationAmounts)
                {
                    // One item per pick method, all pointing at the consolidation id as inventory;
                    // item failures are not logged or retried.
                    var si = await _shippingService.AddShippingItem(
                            new ShippingItem
                            {
                                OrderFulfillmentId = fulfillment,
                                ShippingPackageId = completedPackageId,
                                FulfillableInventory = consolidationAssignment.FulfillableConsolidationId,
                                SerialNumbers = string.Empty,
                                Quantity = quantityPicked
                            },
                            updatedBy)
                        .ConfigureAwait(false);

                    if (si.IsError == false)
                        _logger.LogInformation("Packed Item: {@Result}", si.Value);
                }
            }
        }

        foreach (var pickTicketId in pickTicketIds)
        {
            // Only the first assignment for the ticket is used; tickets not in the loaded batch
            // are skipped.
            var assignment = packableAssignments.FirstOrDefault(pma => pma.PickTicketId == pickTicketId);
            if (assignment is null)
                continue;

            if (assignment.Status == OperationStatus.Complete)
                continue;

            // Result is pick method id -> processable id -> summed picked quantity; tickets with
            // nothing located here are skipped before any fulfillment is opened.
            var ticketPickLines = await _db.PickLines
                .AsNoTracking()
                .Where(pl => pl.PickTicketId == pickTicketId)
                .Where(pl =>
                    pl.PickMethodId != PickMethod.Consolidate.Id && pl.AllocateInLocationId != null)
                .Select(pl => new { pl.PickMethodId, pl.ProcessablePickableId, pl.FulfillableQuantityPicked })
                .GroupBy(pl => pl.PickMethodId)
                .ToDictionaryAsync(k => k.Key, v => v.GroupBy(pl => pl.ProcessablePickableId)
                    .ToDictionary(k => k.Key, v => v.Sum(pl => pl.FulfillableQuantityPicked)))
                .ConfigureAwait(false);
            if (ticketPickLines == null || ticketPickLines.Count == 0)
                continue;

            Guid shippingPackage;

            // False means an open fulfillment that already holds packages is reused, not closed.
            var fulfillmentResult = await EnsureOpenFulfillmentAsync(assignment.FulfillableConsolidationId, false)
                .ConfigureAwait(false);
            if (fulfillmentResult.IsError)
            {
                _logger.LogError("Error ensuring open fulfillment: {Message}",
                    string.Join(", ", fulfillmentResult.Errors.Select(e => e.Description)));
                continue;
            }

            var fulfillment = await _fulfillableConsolidationService
                .GetOpenFulfillmentIdAsync(assignment.FulfillableConsolidationId)
                .ConfigureAwait(false);

            var packResult = await _shippingPackageService.Pack(fulfillment, pickTicketId, updatedBy)
                .ConfigureAwait(false);
            if (packResult.IsError == false)
            {
                _logger.LogInformation("Packing package (from fulfillment: {FulfillmentId}) {PackageId}",
                    packResult.Value, pickTicketId);
                shippingPackage = packResult.Value;
            }
            else
            {
                _logger.LogCritical("Failed to pack shipping package: {PackageId}", pickTicketId);
                continue;
            }

            foreach (var (_, pickedQuantitiesForProcessable) in ticketPickLines)
            {
                foreach (var (processableId, quantityPicked) in pickedQuantitiesForProcessable)
                {
                    var si = await _shippingService.AddShippingItem(new ShippingItem
                        {
                            OrderFulfillmentId = fulfillment,
                            ShippingPackageId = shippingPackage,
                            FulfillableInventory = processableId,
                            SerialNumbers = string.Empty,
                            Quantity = quantityPicked
                        }, updatedBy)
                        .ConfigureAwait(false);

                    if (si.IsError == false)
                        _logger.LogInformation("Packed Item: {@Result}", si.Value);
                }
            }
        }

        return true;
    }
#endif
}
