#pragma warning disable CS0618 // Type or member is obsolete

using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Only for old order management. Will be removed in a future version.")]
public class OrderHeader : KeyedBaseEntity
{
    /// <summary>
    /// A new header starts with sequence 10, unlike OrderDetail which starts at 0, and with status
    /// Available. Its two creation timestamps are set from separate DateTime.UtcNow calls, so they
    /// can differ by a few ticks.
    /// </summary>
    public OrderHeader()
    {
        OrderNumber = string.Empty;
        Sequence = 10;
        OrderStatus = LegacyOrderStatus.Available;
        CreateDateTime = DateTime.UtcNow;
        DateTimeRecordEntered = DateTime.UtcNow;
        OrderDetails = new HashSet<OrderDetail>();
        ShippingBoxes = new HashSet<ShippingBox>();
    }

    /// <summary>
    /// This nullable, obsolete timestamp is still set at construction, alongside the non-nullable
    /// DateTimeRecordEntered below.
    /// </summary>
    [Obsolete("Deprecated in favor of standardized 'CreatedDateTime' in base entity class. Transition for this will be gradual.")]
    public DateTime? CreateDateTime { get; set; }

    public int FulfillmentNumber { get; set; }

    public string OrderNumber { get; set; }

    public string? ClientOrderNumber { get; set; }

    public LegacyOrderStatus OrderStatus { get; set; }

    /// <summary>
    /// IsPackedOrVerified is stored apart from PackedVerifiedDateTime. Nothing here ties the flag
    /// to that timestamp being set.
    /// </summary>
    public bool IsPackedOrVerified { get; set; }

    public int Sequence { get; set; }

    public string? Notes { get; set; }

    public string? InternalNotes { get; set; }

    public string? ExternalId { get; set; }

    public string? Barcode { get; set; }

    public bool OrderLock { get; set; }

    [Obsolete("This is used for WMS Fusion only and will be going away after the app transition.")]
    public OrderPickMethod OrderPickMethod { get; set; }

    public string? CustomerName { get; set; }

    public string? VendorName { get; set; }

    [Obsolete]
    public bool ChaosVerify { get; set; }

    [Obsolete]
    public bool UseLIFO { get; set; }

    [Obsolete]
    public bool CanConvertToEaches { get; set; }

    public string? CustomField1 { get; set; }

    public string? CustomField2 { get; set; }

    public string? CustomField3 { get; set; }

    public string? CustomField4 { get; set; }

    public DateTime? CustomField5 { get; set; }

    #region date times

    /// <summary>
    /// DateTimeRecordEntered is the only non-nullable timestamp in this block. The other timestamps
    /// stay null until something sets them.
    /// </summary>
    public DateTime DateTimeRecordEntered { get; set; }

    public DateTime? InProcessDateTime { get; set; }

    public DateTime? CompletedDateTime { get; set; }

    public DateTime? PackedVerifiedDateTime { get; set; }

    public DateTime? ShippedDateTime { get; set; }

    public DateTime? ShipByDateTime { get; set; }

    #endregion

    #region relational properties

    #region scalar relational properties

    /// <summary>
    /// SalesChannel and HostSystem are plain strings even though they sit in the relational region.
    /// They have no foreign key or navigation.
    /// </summary>
    public string? SalesChannel { get; set; }

    public string? HostSystem { get; set; }

    [Obsolete]
    public int? ZoneId { get; set; }

    [Obsolete]
    public Zone? Zone { get; set; }

    [Obsolete]
    public string? PickZoneName { get; set; }

    [Obsolete]
    public string? ECommerceShop { get; set; }

    [Obsolete]
    public string? SystemDefinedField { get; set; }

    /// <summary>
    /// PackageType is a non-nullable enum, so an order that never sets it holds the enum's default
    /// value.
    /// </summary>
    [Obsolete]
    public BoxType PackageType { get; set; }

    [Obsolete]
    public string? CustomerNumber { get; set; }

    #endregion

    /// <summary>
    /// Each optional relation pairs a nullable int id with a nullable navigation, so an order can
    /// exist with none of them set.
    /// </summary>
    public int? ShippingInfoId { get; set; }
    public ShippingInfo? ShippingInfo { get; set; }

    public int? ClientId { get; set; }
    public Client? Client { get; set; }

    public int? CartTypeId { get; set; }
    public CartType? CartType { get; set; }

    public int? CellGroupId { get; set; }
    public CellPickGroup? CellGroup { get; set; }

    public int? BatchId { get; set; }
    public Batch? Batch { get; set; }

    public int? CartCompartmentId { get; set; }
    public CartCompartment? CartCompartment { get; set; }

    public int? AreaId { get; set; }
    public Area? Area { get; set; }

    /// <summary>
    /// Both collections start as empty HashSets in the constructor.
    /// </summary>
    public ICollection<OrderDetail> OrderDetails { get; set; }

    public ICollection<ShippingBox> ShippingBoxes { get; set; }

    #endregion
}
#pragma warning restore CS0618
