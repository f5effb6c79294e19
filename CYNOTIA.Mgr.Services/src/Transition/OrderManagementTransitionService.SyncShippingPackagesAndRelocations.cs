/*
 * Reconciles one order fulfillment's shipping packages and their items with the header's shipping
 * boxes, and moves a transition partition's locations onto a mapped facility.
 * SyncShippingPackagesAsync loads the existing packages with their items and deletes those whose
 * package number matches no box. It then creates or updates one package per box and diffs each
 * package's items by consolidation line id. It only stages changes on dbContext, calls no
 * SaveChanges, and returns whether anything was staged. RelocateLocationsTransitionPartitionsAsync
 * instead runs a set-based update straight against the database.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// Reconcile ShippingPackage + ShippingPackageItem from header.ShippingBoxes.
    /// Deletes orphaned packages AND their items. Returns whether anything changed.
    /// </summary>
    private async Task<bool> SyncShippingPackagesAsync(OrderFulfillment of, OrderHeader header, FulfillableConsolidation consolidation, IReadOnlyDictionary<Guid, int> orderLineNumberByPtlId, string updatedBy, CancellationToken cancellationToken)
    {
        // Set on every add, field change or removal below, so a caller can tell whether anything
        // was staged.
        var dirty = false;
        // One timestamp shared by every UpdatedDateTime stamped in this call.
        var now = DateTime.UtcNow;

        // Items are eagerly loaded so orphan deletion and the per-box item diff below both see
        // them.
        var packages = await dbContext.ShippingPackages
            .Include(p => p.ShippingPackageItems)
            .Where(p => p.OrderFulfillmentId == of.Id)
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        // Box numbers are matched against PackageNumber, and duplicate box numbers collapse into
        // one entry.
        var legacyBoxNumbers = header.ShippingBoxes.Select(b => b.BoxNumber).ToHashSet();
        // ToList lets the loop remove from packages while it runs.
        foreach (var orphan in packages.Where(p => !legacyBoxNumbers.Contains(p.PackageNumber)).ToList())
        {
            // A package's items are removed before the package itself, so both are staged for
            // deletion.
            foreach (var item in orphan.ShippingPackageItems.ToList())
                dbContext.ShippingPackageItems.Remove(item);
            dbContext.ShippingPackages.Remove(orphan);
            packages.Remove(orphan);
            dirty = true;
        }

        // With no boxes, every package was orphaned and removed above, so only that result is left
        // to report.
        if (header.ShippingBoxes.Count == 0) return dirty;

        // Key is (order line number, item master id), where the order line number comes from
        // orderLineNumberByPtlId by pick ticket line id and falls back to the line's own
        // LineNumber; e.g. an unmapped line with LineNumber 3 and ItemMasterId 17 gets key (3,
        // 17).
        var consolidationLineByKey = BuildLineLookup(consolidation.Lines.OfType<FulfillableConsolidationLine>(), l => (orderLineNumberByPtlId.GetValueOrDefault(l.PickTicketLineId, l.LineNumber), (int?)l.ItemMasterId), "FulfillableConsolidationLine", consolidation.Id);
        // Details with no consolidation line are left out.
        var orderDetailById = header.OrderDetails
            .Where(d => consolidationLineByKey.ContainsKey((d.LineNumber, d.ItemMasterId)))
            .ToDictionary(d => d.Id, d => consolidationLineByKey[(d.LineNumber, d.ItemMasterId)]);
        // Each box is reconciled to the package with the same number.
        foreach (var box in header.ShippingBoxes)
        {
            // packages also holds packages added in earlier iterations, so a repeated box number
            // reuses that package instead of adding a second one.
            var package = packages.FirstOrDefault(p => p.PackageNumber == box.BoxNumber);
            if (package is null)
            {
                package = new ShippingPackage
                {
                    PackageNumber = box.BoxNumber,
                    OrderFulfillmentId = of.Id,
                    Label = box.Label,
                    Length = box.Length,
                    Width = box.Width,
                    Height = box.Height,
                    Device = box.Device,
                    User = box.User,
                    CreatedSource = box.CreatedSource,
                    NetWeight = box.Weight,
                    WeightUnit = box.WeightUnit,
                    TrackingNumber = box.TrackingNumber,
                    ShipmentStatus = box.ShipmentStatus,
                    ShippedUtc = box.ShippedDateTime,
                    Status = MapPackageStatus(box.Status),
                    UpdatedBy = updatedBy
                };
                // Items for the new package are attached further down through its
                // ShippingPackageItems collection.
                dbContext.ShippingPackages.Add(package);
                packages.Add(package);
                dirty = true;
            }
            else
            {
                // A field is assigned only when it differs, so UpdatedBy and UpdatedDateTime move
                // only on a real change; Device, User and CreatedSource are set only on creation.
                var changed = false;
                if (package.Label != box.Label) { package.Label = box.Label; changed = true; }
                if (package.Length != box.Length) { package.Length = box.Length; changed = true; }
                if (package.Width != box.Width) { package.Width = box.Width; changed = true; }
                if (package.Height != box.Height) { package.Height = box.Height; changed = true; }
                if (package.NetWeight != box.Weight) { package.NetWeight = box.Weight; changed = true; }
                if (package.WeightUnit != box.WeightUnit) { package.WeightUnit = box.WeightUnit; changed = true; }
                if (package.TrackingNumber != box.TrackingNumber) { package.TrackingNumber = box.TrackingNumber; changed = true; }
                if (package.ShipmentStatus != box.ShipmentStatus) { package.ShipmentStatus = box.ShipmentStatus; changed = true; }
                if (package.ShippedUtc != box.ShippedDateTime) { package.ShippedUtc = box.ShippedDateTime; changed = true; }
                var newStatus = MapPackageStatus(box.Status);
                if (package.Status != newStatus) { package.Status = newStatus; changed = true; }
                if (changed) { package.UpdatedBy = updatedBy; package.UpdatedDateTime = now; dirty = true; }
            }

            // Diff items: sync existing by consolidation line, add new ones, remove dropped.
            var expectedConsolidationLineIds = new HashSet<Guid>();
            // Box items whose OrderDetailId has no consolidation line are skipped and stay out of
            // the expected set, so a package item for that line is removed below unless another
            // box item maps to it.
            foreach (var item in box.ShippingBoxItems)
            {
                if (!orderDetailById.TryGetValue(item.OrderDetailId, out var cLine)) continue;
                expectedConsolidationLineIds.Add(cLine.Id);

                // When two box items map to the same consolidation line, the first adds the
                // package item and the second finds it, so the later item's values win.
                var packageItem = package.ShippingPackageItems.FirstOrDefault(pi => pi.FulfillableConsolidationLineId == cLine.Id);
                if (packageItem is null)
                {
                    package.ShippingPackageItems.Add(new ShippingPackageItem
                    {
                        FulfillableConsolidationLineId = cLine.Id,
                        Quantity = item.Quantity,
                        LotNumber = item.LotNumber,
                        SerialNumber = item.SerialNumber,
                        UpdatedBy = updatedBy
                    });
                    dirty = true;
                }
                else
                {
                    if (packageItem.Quantity != item.Quantity)
                    {
                        packageItem.Quantity = item.Quantity;
                        packageItem.UpdatedBy = updatedBy;
                        packageItem.UpdatedDateTime = now;
                        dirty = true;
                    }
                    if (packageItem.LotNumber != item.LotNumber) { packageItem.LotNumber = item.LotNumber; dirty = true; }
                    if (packageItem.SerialNumber != item.SerialNumber) { packageItem.SerialNumber = item.SerialNumber; dirty = true; }
                }
            }

            // ToList snapshots the stale items so the collection can be modified inside the loop;
            // each is detached from the navigation and staged for deletion.
            foreach (var packageItem in package.ShippingPackageItems.Where(pi => !expectedConsolidationLineIds.Contains(pi.FulfillableConsolidationLineId)).ToList())
            {
                package.ShippingPackageItems.Remove(packageItem);
                dbContext.ShippingPackageItems.Remove(packageItem);
                dirty = true;
            }
        }

        return dirty;
    }

    /// <summary>
    /// Move the partition's locations onto the mapping's facility. Returns the number of updated rows.
    /// </summary>
    private async Task<int> RelocateLocationsTransitionPartitionsAsync(AreaZoneMapping mapping, Guid attemptId, CancellationToken cancellationToken)
    {
        // A mapping without a facility touches no rows and reports 0.
        if (!mapping.FacilityId.HasValue) return 0;

        var facilityId = mapping.FacilityId.Value;
        var partitionLocationIds = SnapshotPartitionLocationIds(attemptId, mapping.AreaId, mapping.SourceZoneId);

        // Locations already on the target facility are filtered out, so the count covers only rows
        // actually moved and a rerun returns 0; ExecuteUpdateAsync runs immediately in the
        // database and does not refresh Location entities tracked by this context.
        return await dbContext.Locations
            .Where(l => partitionLocationIds.Contains(l.Id) && (l.FacilityId == null || l.FacilityId.Value != facilityId))
            .ExecuteUpdateAsync(s => s.SetProperty(l => l.FacilityId, facilityId), cancellationToken)
            .ConfigureAwait(false);
    }
}
