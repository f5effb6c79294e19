using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.PickTickets.Create.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Create.Models;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// Helpers the legacy-order reconcile pieces (ProcessSingleOrderHeader, CoalesceOrderDetails,
/// PickTicketReconcile, FulfillmentReconcile, BuildPickTicketDeepGraph,
/// SyncShippingPackagesAndRelocations) call and no piece holds, written from their names, their
/// call sites and the models.
/// </summary>
public partial class OrderManagementTransitionService
{
    private IFulfillableConsolidationService _consolidationCommandService => fulfillableConsolidationService;
    private IOrderFulfillmentService _orderFulfillmentCommandService => orderFulfillmentService;

    // The reconcile pieces call the pick, package and deep-graph reconciles of SyncPickTicketLines,
    // SyncShippingPackagesAndRelocations and BuildPickTicketDeepGraph by these names.
    private Task<bool> ReconcilePicksAsync(IReadOnlyList<OrderDetail> coalescedDetails, IReadOnlyDictionary<Guid, int> orderLineNumberById, PickTicket pickTicket,
        string updatedBy, LotSerialCache lotSerialCache, CancellationToken cancellationToken)
        => SyncPickTicketLinesAsync(pickTicket, coalescedDetails, orderLineNumberById, lotSerialCache, updatedBy, cancellationToken);
    private Task<bool> ReconcileShippingPackagesAsync(OrderHeader header, IReadOnlyList<OrderDetail> coalescedDetails, IReadOnlyDictionary<Guid, int> orderLineNumberByPtlId,
        FulfillableConsolidation? consolidation, OrderFulfillment fulfillment, string updatedBy, CancellationToken cancellationToken)
        => SyncShippingPackagesAsync(fulfillment, header, consolidation!, orderLineNumberByPtlId, updatedBy, cancellationToken);
    private Task<ErrorOr<DeepGraphResult>> ReconcileDeepGraphAsync(OrderHeader header, IReadOnlyList<OrderDetail> coalescedDetails, IReadOnlyDictionary<Guid, int> orderLineNumberById,
        PickTicket pickTicket, FulfillableConsolidation? consolidation, bool hasPackActivity, string updatedBy, LotSerialCache lotSerialCache, BatchCache batchCache, CancellationToken cancellationToken)
        => BuildPickTicketDeepGraphAsync(coalescedDetails, orderLineNumberById, pickTicket, header, hasPackActivity, consolidation, updatedBy, batchCache, lotSerialCache, cancellationToken);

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

    /// <summary>Legacy box status to package status: a complete box is a closed package, any other an open one.</summary>
    private static ShippingPackageStatus MapPackageStatus(ShippingBoxStatus status)
        => status == ShippingBoxStatus.Complete ? ShippingPackageStatus.Closed : ShippingPackageStatus.Open;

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

    /// <summary>A new sales order (with its pick ticket) from a legacy header and its coalesced details.</summary>
    private async Task<ErrorOr<Guid>> CreateSalesOrderFromHeaderAsync(OrderHeader header, IReadOnlyList<OrderDetail> coalescedDetails, string updatedBy, Guid? orderProcessId)
    {
        // A line number used twice (bundle and single lines sharing it) is numbered anew.
        var usedLines = new HashSet<int>();
        return await salesOrderCreateService.CreateAsync(new CreateSalesOrderWithIds
        {
            OrderNumber = header.OrderNumber, ClientOrderNumber = header.ClientOrderNumber, Sequence = header.Sequence, Notes = header.Notes,
            ExternalId = header.ExternalId, ExternalSystem = header.HostSystem, Barcode = header.Barcode, SalesChannel = header.SalesChannel,
            PlacedDateTime = header.CreateDateTime, ShipByDateTime = header.ShipByDateTime, CustomField1 = header.CustomField1,
            CustomField2 = header.CustomField2, CustomField3 = header.CustomField3, CustomField4 = header.CustomField4,
            CustomField5 = header.CustomField5, ClientId = header.ClientId, OrderProcessId = orderProcessId,
            OrderLines = coalescedDetails.OrderBy(d => d.LineNumber)
                .Select(d => new CreateSalesOrderLineWithIds { ItemId = d.ItemMasterId, Quantity = d.Quantity, LineNumber = usedLines.Add(d.LineNumber) ? d.LineNumber : null })
                .ToList(),
        }, new CreateSalesOrderConfig { AutoGenerateLineNumbersOnNull = true, AutoGeneratePickTicketOnCreate = true }, updatedBy).ConfigureAwait(false);
    }

    /// <summary>A pick ticket over every item line of an existing sales order, loaded with its lines.</summary>
    private async Task<ErrorOr<PickTicket>> CreatePickTicketForSalesOrderAsync(Guid salesOrderId, string updatedBy, CancellationToken cancellationToken)
    {
        var lines = await db.OrderLines.OfType<ItemOrderLine>().Where(ol => ol.OrderId == salesOrderId)
            .Select(ol => new CreatePickTicketLineWithIds { LineId = ol.Id, Quantity = ol.Quantity })
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        var created = await pickTicketCreateService.CreateAsync(new CreatePickTicketWithIds { OrderId = salesOrderId, PickTicketLines = lines },
            new CreatePickTicketConfig(), updatedBy).ConfigureAwait(false);
        if (created.IsError) return created.Errors;
        return await db.PickTickets.Include(pt => pt.PickTicketLines).FirstAsync(pt => pt.Id == created.Value, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Brings the order's item lines in line with the coalesced details, matched on (line number,
    /// item), else on the item alone (a line renumbered at create): quantities follow the legacy
    /// detail and missing lines are added. Lines are not removed.
    /// </summary>
    private bool ReconcileOrderLines(IReadOnlyList<OrderDetail> coalescedDetails, SalesOrder so, string updatedBy)
    {
        var changed = false;
        var lines = so.OrderLines.OfType<ItemOrderLine>().ToList();
        var unmatched = coalescedDetails.Where(d => !lines.Any(l => l.LineNumber == d.LineNumber && l.ItemMasterId == d.ItemMasterId)).ToList();
        var free = lines.Where(l => !coalescedDetails.Any(d => l.LineNumber == d.LineNumber && l.ItemMasterId == d.ItemMasterId)).ToList();
        foreach (var d in coalescedDetails)
        {
            var line = unmatched.Contains(d)
                ? free.FirstOrDefault(l => l.ItemMasterId == d.ItemMasterId)
                : lines.First(l => l.LineNumber == d.LineNumber && l.ItemMasterId == d.ItemMasterId);
            if (line is not null) free.Remove(line);
            if (line is null)
            {
                line = new ItemOrderLine
                {
                    OrderId = so.Id, LineNumber = so.OrderLines.Any(l => l.LineNumber == d.LineNumber) ? so.OrderLines.Max(l => l.LineNumber) + 1 : d.LineNumber,
                    ItemMasterId = d.ItemMasterId, Quantity = d.Quantity, UpdatedBy = updatedBy,
                };
                // Tracked at once, so the line has its Id for the line-number map the caller builds next.
                so.OrderLines.Add(line);
                db.ItemOrderLines.Add(line);
                lines.Add(line);
                changed = true;
            }
            else if (line.Quantity != d.Quantity)
            {
                line.Quantity = d.Quantity;
                line.UpdatedBy = updatedBy;
                line.UpdatedDateTime = DateTime.UtcNow;
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>Sets each legacy detail's pick and pack status to the one its legacy state derives.</summary>
    private static bool ReconcileLegacyDetailStatuses(OrderHeader header)
    {
        var changed = false;
        foreach (var d in header.OrderDetails)
        {
            var pick = DerivePickStatus(d);
            var pack = DerivePackStatus(d);
            if (d.PickStatus != pick) { d.PickStatus = pick; changed = true; }
            if (d.PackStatus != pack) { d.PackStatus = pack; changed = true; }
        }
        return changed;
    }

    /// <summary>Legacy order status to the pick ticket status of the same meaning (an errored order is held).</summary>
    private static PickTicketStatus DerivePickTicketStatus(OrderHeader header) => header.OrderStatus switch
    {
        LegacyOrderStatus.InProcess => PickTicketStatus.InProgress,
        LegacyOrderStatus.Complete => PickTicketStatus.Complete,
        LegacyOrderStatus.Hold or LegacyOrderStatus.Error => PickTicketStatus.OnHold,
        _ => PickTicketStatus.Available,
    };

    /// <summary>
    /// The transition-derived tag values of a header: each non-blank field under its prefix (gift
    /// message and integration status from its shipping info), cut to the tag length.
    /// </summary>
    private static IEnumerable<string> BuildTagsFromHeader(OrderHeader header)
    {
        (string Prefix, string? Value)[] fields =
        [
            (_vendorNameTagPrefix, header.VendorName), (_eCommerceShopTagPrefix, header.ECommerceShop),
            (_internalNotesTagPrefix, header.InternalNotes), (_giftMessageTagPrefix, header.ShippingInfo?.GiftMessage),
            (_systemDefinedFieldTagPrefix, header.SystemDefinedField), (_integrationStatusTagPrefix, header.ShippingInfo?.IntegrationStatus?.Name),
        ];
        foreach (var (prefix, value) in fields)
        {
            if (string.IsNullOrWhiteSpace(value)) continue;
            var tag = prefix + value.Trim();
            yield return tag.Length > _maxTagValueLength ? tag[.._maxTagValueLength] : tag;
        }
    }

    /// <summary>
    /// A fulfillable consolidation for the pick ticket (which projects the ticket's lines onto it)
    /// with an open fulfillment, loaded with its lines and fulfillments.
    /// </summary>
    private async Task<ErrorOr<FulfillableConsolidation>> EnsureConsolidationAndFulfillmentAsync(PickTicket pickTicket, string updatedBy, CancellationToken cancellationToken)
    {
        var created = await fulfillableConsolidationCreateService.CreateAsync(
            new CreateFulfillableConsolidationWithIds { FacilityId = pickTicket.FacilityId, PickTicketIds = [pickTicket.Id] },
            new CreateFulfillableConsolidationConfig(), updatedBy, cancellationToken).ConfigureAwait(false);
        if (created.IsError) return created.Errors;
        var fulfillment = await fulfillableConsolidationService.EnsureOpenFulfillmentAsync(created.Value, cancellationToken).ConfigureAwait(false);
        if (fulfillment.IsError) return fulfillment.Errors;
        return await db.FulfillableConsolidations.Include(c => c.Lines).Include(c => c.OrderFulfillments)
            .FirstAsync(c => c.Id == created.Value, cancellationToken).ConfigureAwait(false);
    }
}
