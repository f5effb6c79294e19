/*
 * Request and response shapes for legacy packing: the packing order rows of a batch, the lines of
 * one order, shipping boxes with their items, and the data for creating, closing, resizing and
 * filling boxes. Several requests carry Action delegates that the packing code can invoke for
 * printing, box creation or reprints, so the code that builds the request supplies those effects.
 * Line and row quantities run from ordered to picked to packed, and the line's derived amounts are
 * computed from them on each read rather than stored. LegacyPackingItem is the input to box
 * fitting and gives item sizes, weight and quantity.
 */
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Shared.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.PackOne;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

// Request and response models of the legacy packing service (IOldOrderMgmtPackingService), with the
// members its callers use.

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtGetPackingOrders
{
    public int BatchId { get; set; }
    public string BatchNumber { get; set; } = string.Empty;
    /// <summary>
    /// The nullable id sits beside a non-null name that defaults to empty, so a batch without a
    /// station shows a null id and a blank name.
    /// </summary>
    public int? PrintStationId { get; set; }
    public string PrintStationName { get; set; } = string.Empty;
    /// <summary>
    /// This is a batch-level flag; each row in PackingOrders also carries its own IsSingleSku.
    /// </summary>
    public bool IsSingleSku { get; set; }
    public List<OldOrderMgmtPackingOrder> PackingOrders { get; set; } = [];
    /// <summary>
    /// Pack-one entries of the same batch, one per order line of a single-item order, kept apart
    /// from the cart rows in PackingOrders.
    /// </summary>
    public List<PackOneOrder> PackOneOrders { get; set; } = [];
}

/// <summary>One row of the packing order list: an order on one cart.</summary>
[Obsolete("Legacy packing model.")]
public class OldOrderMgmtPackingOrder
{
    /// <summary>
    /// RowId is separate from OrderId because each row is an order on one cart, not a whole order.
    /// </summary>
    public int RowId { get; set; }
    public int OrderId { get; set; }
    public string OrderNumber { get; set; } = string.Empty;
    public int? CartId { get; set; }
    public string CartLabel { get; set; } = string.Empty;
    public int? CartCompartmentId { get; set; }
    public string CartCompartment { get; set; } = string.Empty;
    /// <summary>
    /// Quantity is the ordered amount, and PickedQuantity and PackedQuantity count toward it: 10, 7
    /// and 4 mean 3 picked units still wait to be packed.
    /// </summary>
    public int Quantity { get; set; }
    public int PickedQuantity { get; set; }
    public int PackedQuantity { get; set; }
    public bool IsSingleSku { get; set; }
    public bool IsPackedOrVerified { get; set; }
    public int ShippingBoxCount { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtGetPackingOrderLines
{
    public int UserId { get; set; }
    public int DeviceId { get; set; }
    public int OrderId { get; set; }
    /// <summary>
    /// Cart and compartment are nullable, so a request can name an order without naming its cart.
    /// </summary>
    public int? CartId { get; set; }
    public int? CartCompartmentId { get; set; }
    /// <summary>A refresh reads the lines without auto-packing them first.</summary>
    public bool Refresh { get; set; }
}

/// <summary>
/// Inherits every field of the line request and adds optional delegates, so one object carries both
/// the query and the callbacks.
/// </summary>
[Obsolete("Legacy packing model.")]
public class OldOrderMgmtGetPackingOrderLinesWithAutoBoxData : OldOrderMgmtGetPackingOrderLines
{
    /// <summary>Called with (deviceId, orderId) when packing prints automatically.</summary>
    public Action<int, int>? PrintToStationAction { get; set; }
    /// <summary>
    /// Optional; null means no delegate is supplied for box-added notices.
    /// </summary>
    public Action<PackingBoxAdded>? BoxAddedAction { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtPackingOrderLine
{
    /// <summary>
    /// Id is this row's own key, while OrderLineId and OrderId name the order line and order it
    /// shows.
    /// </summary>
    public int Id { get; set; }
    public int OrderLineId { get; set; }
    public int OrderId { get; set; }
    public string OrderNumber { get; set; } = string.Empty;
    public int LineNumber { get; set; }
    public int Quantity { get; set; }
    public int PickedQuantity { get; set; }
    /// <summary>
    /// Both derived amounts below subtract PackedQuantity and neither is clamped, so picked 2 with
    /// 3 packed gives QtyToPack -1.
    /// </summary>
    public int PackedQuantity { get; set; }
    /// <summary>Picked but not yet packed: picked 5 with 2 packed gives 3.</summary>
    public int QtyToPack => PickedQuantity - PackedQuantity;
    /// <summary>Ordered but not yet packed: ordered 5 with 2 packed gives 3.</summary>
    public int QtyToPick => Quantity - PackedQuantity;
    public string? OrderLineNotes { get; set; }
    public int ItemId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string ItemDescription { get; set; } = string.Empty;
    public string ItemImageUrl { get; set; } = string.Empty;
    public bool ItemRequiresLot { get; set; }
    public bool ItemRequiresSerial { get; set; }
    /// <summary>
    /// Defaults to an empty sequence, so the aliases can be enumerated without a null check.
    /// </summary>
    public IEnumerable<FlatItemAlias> ItemAliases { get; set; } = [];
    public string CartLabel { get; set; } = string.Empty;
    public string CartCompartment { get; set; } = string.Empty;
    public bool HasOverflow { get; set; }
    public decimal TotalWeight { get; set; }
    public decimal TotalCube { get; set; }
    public int? ShippingInfoId { get; set; }
    public int PrintDocsCount { get; set; }
    public int ShippingBoxCount { get; set; }
    /// <summary>
    /// Status is a plain int here, not an enum.
    /// </summary>
    public int Status { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtPackingShippingBox
{
    public int Id { get; set; }
    /// <summary>
    /// BoxNumber counts boxes within one order; pack-one packout gives the next box the order's
    /// highest number plus one. Label is the separate printed text and may be null.
    /// </summary>
    public int BoxNumber { get; set; }
    public string? Label { get; set; }
    public int Status { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public decimal Weight { get; set; }
    /// <summary>
    /// A box without a config keeps BoxConfigId null, and BoxCode defaults to empty.
    /// </summary>
    public int? BoxConfigId { get; set; }
    public string BoxCode { get; set; } = string.Empty;
    public List<OldOrderMgmtPackingShippingBoxItem> ShippingBoxItems { get; set; } = [];
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtPackingShippingBoxItem
{
    public int Id { get; set; }
    public int OrderDetailId { get; set; }
    public int LineNumber { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public int Quantity { get; set; }
    /// <summary>
    /// Lot and serial are nullable, for box items of items that track neither.
    /// </summary>
    public string? LotNumber { get; set; }
    public string? SerialNumber { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtPackingGetShippingBoxesResponse
{
    /// <summary>
    /// The completion flag comes back together with the full box list of the order.
    /// </summary>
    public bool IsPackedComplete { get; set; }
    public List<OldOrderMgmtPackingShippingBox> ShippingBoxes { get; set; } = [];
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtCreatePackingBox
{
    public int OrderId { get; set; }
    public int DeviceId { get; set; }
    /// <summary>
    /// When BoxConfigId is null, the box is requested without a box config.
    /// </summary>
    public int? BoxConfigId { get; set; }
    /// <summary>The label used when the app settings do not build one (CreateShippingLPN off).</summary>
    public string? LpnString { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtCreateShippingBoxData
{
    public int OrderId { get; set; }
    public int DeviceId { get; set; }
    public int? BoxConfigId { get; set; }
    public string? Lpn { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtCloseShippingBoxData
{
    /// <summary>
    /// Closes a single box by its id; the close-all request below is keyed by order instead.
    /// </summary>
    public int ShippingBoxId { get; set; }
    public int DeviceId { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtCloseAllShippingBoxesData
{
    public int OrderId { get; set; }
    public int DeviceId { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtUpdateShippingBoxConfigData
{
    public int ShippingBoxId { get; set; }
    /// <summary>
    /// Sets a box's config, while the custom dims request sets sizes directly without one.
    /// </summary>
    public int BoxConfigId { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtUpdateCustomBoxDimsData
{
    public int ShippingBoxId { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtPackOrderLinesData
{
    public int DeviceId { get; set; }
    /// <summary>
    /// Every line in OrderLines is packed into this one box.
    /// </summary>
    public int ShippingBoxId { get; set; }
    public List<OldOrderMgmtPackOrderLine> OrderLines { get; set; } = [];
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtPackOrderLine
{
    public int OrderLineId { get; set; }
    /// <summary>
    /// Here QtyToPack is an amount the caller asks for, unlike the computed QtyToPack on
    /// OldOrderMgmtPackingOrderLine.
    /// </summary>
    public int QtyToPack { get; set; }
    public string? LotNumber { get; set; }
    public string? SerialNumber { get; set; }
}

[Obsolete("Legacy packing model.")]
public class OldOrderMgmtReprintPrintMessagesData
{
    public int DeviceId { get; set; }
    public List<int> PrintMessageIds { get; set; } = [];
    /// <summary>
    /// Optional delegate that takes a ReprintMessage; null means none is supplied.
    /// </summary>
    public Action<ReprintMessage>? ReprintMessageAction { get; set; }
}

/// <summary>An order line to place in boxes: its item's size and weight and the quantity.</summary>
[Obsolete("Legacy packing model for EB-AFIT algorithm.")]
public class LegacyPackingItem
{
    public int OrderDetailId { get; set; }
    public int ItemMasterId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public int Quantity { get; set; }
    /// <summary>
    /// Sizes and weight are per unit, and Quantity says how many units to place. For example, 3
    /// units of 2 x 2 x 1 fill 12 cubic units in all.
    /// </summary>
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public decimal Weight { get; set; }
}
