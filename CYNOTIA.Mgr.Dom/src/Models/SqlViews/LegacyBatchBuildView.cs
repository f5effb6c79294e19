/*
 * Carries one order row of a legacy batch-building listing and holds data only, with no logic. The
 * row holds pack-one and cell-pick eligibility, zone and cell-group strings, and totals for lines,
 * quantity, cube and weight. It also holds item and pick-location lists, pick sequencing, and
 * customer, shipment, integration and custom fields. It is marked Obsolete, so every reference
 * raises a build warning.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

[Obsolete]
public class LegacyBatchBuildView
{
    public int Id { get; set; }

    /// <summary>
    /// A 64-bit value, separate from the int Id; the class neither assigns nor checks it.
    /// </summary>
    public long RowNumber { get; set; }

    public string OrderNumber { get; set; }

    public string? AllocatedZones { get; set; }

    public int Sequence { get; set; }

    public LegacyOrderStatus OrderStatus { get; set; }

    /// <summary>
    /// Non-nullable flags, so each row states plainly whether it is eligible for pack-one and for
    /// cell picking.
    /// </summary>
    public bool PackOneEligibility { get; set; }

    public bool CellPickEligibility { get; set; }

    public string? CellGroups { get; set; }

    public string? FullOrderZones { get; set; }
    public DateTime? ShipByDateTime { get; set; }

    /// <summary>
    /// Non-nullable here, unlike the nullable CreateDateTime in LegacyAllOrderManagerViewItem.
    /// </summary>
    public DateTime CreateDateTime { get; set; }

    public int TotalLines { get; set; }

    public int TotalQuantity { get; set; }

    /// <summary>
    /// Cube and weight totals are nullable decimals, while the line and quantity totals above are
    /// non-nullable ints.
    /// </summary>
    public decimal? TotalCube { get; set; }

    public decimal? TotalWeight { get; set; }

    public string? Area { get; set; }
    public string? Notes { get; set; }
    public string? InternalNotes { get; set; }

    public string? SalesChannel { get; set; }
    public string? ECommerceShop { get; set; }
    /// <summary>
    /// Item numbers, descriptions, categories and pick locations each arrive as one string; only
    /// BundleNumbers documents its separator.
    /// </summary>
    public string? ItemNumbers { get; set; }
    public string? ItemDescriptions { get; set; }
    public string? ItemCategories { get; set; }
    /// <summary>
    /// Comma separated list of bundle numbers
    /// </summary>
    public string? BundleNumbers { get; set; }
    public string? PickLocations { get; set; }
    /// <summary>
    /// PickSequence and PickSequenceMagnitude are independent nullable ints; no relation between
    /// them is computed here.
    /// </summary>
    public int? PickSequence { get; set; }
    public int? PickSequenceMagnitude { get; set; }
    public string? CustomerName { get; set; }
    public string? CustomerNumber { get; set; }
    public LegacyShipmentType ShipmentType { get; set; }
    public ShippingAddressValidationStatus AddressValidationStatus { get; set; }
    public string? ShipMethod { get; set; }
    public string? ShippingService { get; set; }

    /// <summary>
    /// Bill of Lading Number (BOLNumber) is used for documenting shipment details in Less Than Truckload (LTL) shipments. See "OrderHeader.BOLNumber" property
    /// </summary>
    public string? BOLNumber { get; set; }

    public string? CustomerAddress { get; set; }
    public string? CustomerCity { get; set; }
    public string? CustomerCountry { get; set; }
    public string? CustomerState { get; set; }
    public string? CustomerZip { get; set; }
    public string? ProNumber { get; set; }
    public string? ShippingCarrier { get; set; }
    public int? IntegrationStatusId { get; set; }
    public string? IntegrationStatus { get; set; }
    public int? ClientId { get; set; }
    public string? Client { get; set; }
    public string? AssignedTo { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    /// <summary>
    /// See "OrderHeader.CustomField5" property
    /// </summary>
    public DateTime? CustomField5 { get; set; }
}
