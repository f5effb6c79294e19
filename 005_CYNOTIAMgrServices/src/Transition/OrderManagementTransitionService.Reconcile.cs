using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Documents;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// Helpers the legacy-order reconcile pieces (.2 to .5, .21, .23) call and no piece holds, written
/// from their names, their call sites and the models.
/// </summary>
public partial class OrderManagementTransitionService
{
    // The reconcile pieces name the logger and the document blob store differently.
    private ILogger fkt => logger; private IDocumentBlobStore fle => documentBlobStore;

    /// <summary>
    /// One detail standing for several legacy details of one line: the first (lowest Id) detail's
    /// fields, the given item and quantity, and the picks, lots/serials and box items of all of them.
    /// Not tracked.
    /// </summary>
    private static OrderDetail BuildCanonicalDetail(OrderHeader header, IReadOnlyList<OrderDetail> lines, int itemMasterId,
        ItemMaster? bundleItemMaster, int bundleQuantity, string? bundleNumber = null)
    {
        var first = lines[0];
        var detail = new OrderDetail
        {
            Id = first.Id, OrderHeaderId = header.Id, LineNumber = first.LineNumber, ItemMasterId = itemMasterId, Quantity = bundleQuantity,
            BundleNumber = bundleNumber ?? first.BundleNumber, Sequence = first.Sequence, LineValue = lines.Sum(l => l.LineValue),
            Notes = first.Notes, HostId = first.HostId, HasOverflow = lines.Any(l => l.HasOverflow), BgColor = first.BgColor, FgColor = first.FgColor,
            PickedBy = first.PickedBy, PackedBy = first.PackedBy,
            PickingStartedDateTime = lines.Min(l => l.PickingStartedDateTime), PackingStartedDateTime = lines.Min(l => l.PackingStartedDateTime),
            PickingCompletedDateTime = lines.All(l => l.PickingCompletedDateTime.HasValue) ? lines.Max(l => l.PickingCompletedDateTime) : null,
            PackingCompletedDateTime = lines.All(l => l.PackingCompletedDateTime.HasValue) ? lines.Max(l => l.PackingCompletedDateTime) : null,
            LastAllocationDateTime = lines.Max(l => l.LastAllocationDateTime), PickLocationId = first.PickLocationId,
            CurrentCartId = first.CurrentCartId, PreviousCartId = first.PreviousCartId, DeviceId = first.DeviceId,
            // The least advanced line sets the status of the whole.
            PickStatus = lines.Min(l => l.PickStatus), PackStatus = lines.Min(l => l.PackStatus),
#pragma warning disable CS0612, CS0618 // legacy statuses
            Status = lines.Min(l => l.Status), VerifyStatus = lines.All(l => l.VerifyStatus == OrderDetailVerifyStatus.Verified) ? OrderDetailVerifyStatus.Verified : first.VerifyStatus,
#pragma warning restore CS0612, CS0618
            UnitOfMeasure = first.UnitOfMeasure, UpdatedBy = first.UpdatedBy,
        };
        if (bundleItemMaster is not null) detail.ItemMaster = bundleItemMaster;
        foreach (var l in lines)
        {
            foreach (var p in l.OrderDetailPicks) detail.OrderDetailPicks.Add(p);
            foreach (var ls in l.OrderDetailLotSerials) detail.OrderDetailLotSerials.Add(ls);
            foreach (var b in l.ShippingBoxItems) detail.ShippingBoxItems.Add(b);
        }
        return detail;
    }

    /// <summary>
    /// The pick status a legacy detail stands at: picking done (complete, packed or verified) is
    /// Picked, or PickedWithShortPicks when its picks fall short; otherwise picks make it
    /// PartiallyPicked.
    /// </summary>
    private static PickStatus DerivePickStatus(OrderDetail d)
    {
        var picked = d.OrderDetailPicks.Sum(p => p.Quantity);
#pragma warning disable CS0612, CS0618 // legacy statuses
        var done = d.Status is OrderDetailStatus.Complete or OrderDetailStatus.Packed || d.VerifyStatus == OrderDetailVerifyStatus.Verified;
#pragma warning restore CS0612, CS0618
        if (done) return picked > 0 && picked < d.Quantity ? PickStatus.PickedWithShortPicks : PickStatus.Picked;
        return picked > 0 ? PickStatus.PartiallyPicked : PickStatus.NotPicked;
    }

    /// <summary>
    /// The pack status a legacy detail stands at: a packed or verified detail is Packed, or
    /// PackedWithShortPacks when its box items fall short; otherwise box items make it PartiallyPacked.
    /// </summary>
    private static PackStatus DerivePackStatus(OrderDetail d)
    {
        var packed = d.ShippingBoxItems.Sum(b => b.Quantity);
#pragma warning disable CS0612, CS0618 // legacy statuses
        var done = d.Status == OrderDetailStatus.Packed || d.VerifyStatus == OrderDetailVerifyStatus.Verified;
#pragma warning restore CS0612, CS0618
        if (done) return packed > 0 && packed < d.Quantity ? PackStatus.PackedWithShortPacks : PackStatus.Packed;
        return packed > 0 ? PackStatus.PartiallyPacked : PackStatus.NotPacked;
    }

    /// <summary>Legacy shipment type to the shipment type of the same meaning.</summary>
    private static ShipmentType MapShipmentType(LegacyShipmentType type) => type switch
    {
        LegacyShipmentType.LocalPickup => ShipmentType.WillCall,
        LegacyShipmentType.PreGeneratedLabel or LegacyShipmentType.PerBoxLabel => ShipmentType.Parcel,
        _ => ShipmentType.None,
    };

    /// <summary>Legacy shipment status to the shipment status of the same meaning.</summary>
    private static ShipmentStatus MapShipmentStatus(LegacyShipmentStatus status) => status switch
    {
        LegacyShipmentStatus.AddressInvalid or LegacyShipmentStatus.LabelFailed => ShipmentStatus.Error,
        LegacyShipmentStatus.LabelReady => ShipmentStatus.ReadyToShip,
        LegacyShipmentStatus.Shipped => ShipmentStatus.Shipped,
        _ => ShipmentStatus.Pending,
    };

    /// <summary>The print station named by a legacy message's queue (trimmed, exact name); null when none.</summary>
    private async Task<Guid?> ResolveBackfillPrintStationIdAsync(string? queue, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(queue)) return null;
        var name = queue.Trim();
        return await db.PrintStationsNew.Where(ps => ps.Name == name).Select(ps => (Guid?)ps.Id)
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>The printer purpose of the given name; null when none.</summary>
    private async Task<Guid?> ResolveBackfillPrinterPurposeIdAsync(string? purposeName, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(purposeName)) return null;
        return await db.PrinterPurposes.Where(pp => pp.Name == purposeName).Select(pp => (Guid?)pp.Id)
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
    }
}
