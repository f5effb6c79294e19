/*
 * Carries one order row of a legacy order listing. The row holds status and pick state, customer
 * and address details, shipment, address-validation and integration status, batch, cart and
 * compartment placement, line and quantity totals, and custom fields. It is marked Obsolete, so
 * every reference raises a build warning. The class is a plain get/set shape typed with the legacy
 * enums imported here.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

[Obsolete]
public class LegacyAllOrderManagerViewItem
{
    public int Id { get; set; }

    public string OrderNumber { get; set; }
    public string? Allocated { get; set; }
    public int Sequence { get; set; }

    public LegacyOrderStatus OrderStatus { get; set; }

    /// <summary>
    /// Same logic as in "NeedsReview" field ("FullOrder" + "Verified" flags)
    /// </summary>
    public bool IsPackedOrVerified { get; set; }
    public string? DeviceName { get; set; }
    /// <summary>
    /// 1.6.++
    /// </summary>
    public bool PickActive { get; set; }
    /// <summary>
    /// Nullable, so orders without a ship-by date carry null rather than a default date.
    /// </summary>
    public DateTime? ShipByDateTime { get; set; }

    public string? CustomerName { get; set; }
    public DateTime? CreateDateTime { get; set; }

    /// <summary>
    /// 1.6.++
    /// </summary>
    public OrderPickMethod OrderPickMethod { get; set; }

    /// <summary>
    /// The upper-case names LINES, QUANTITY, ZONE and ITEM stand as written. Renaming them changes
    /// the names that name-based mappers and serializers see.
    /// </summary>
    public int LINES { get; set; }

    public int QUANTITY { get; set; }

    public string? ZONE { get; set; }

    public string? Notes { get; set; }

    public string? InternalNotes { get; set; }
    public string? Barcode { get; set; }

    public string? SalesChannel { get; set; }

    public string? ECommerceShop { get; set; }

    public string? ITEM { get; set; }
    public string? ItemDescription { get; set; }

    /// <summary>
    /// 1.6.5++
    /// </summary>
    public DateTime? CompletedDateTime { get; set; }

    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    /// <summary>
    /// See "OrderHeader.CustomField5" property
    /// </summary>
    public DateTime? CustomField5 { get; set; }
    public LegacyShipmentType ShipmentType { get; set; }

    /// <summary>
    /// A non-nullable enum, so every row carries some validation status, while the message beside
    /// it may be null.
    /// </summary>
    public ShippingAddressValidationStatus AddressValidationStatus { get; set; }

    public string? AddressValidationMessage { get; set; }
    public string? ShipMethod { get; set; }

    public string? ShippingService { get; set; }

    /// <summary>
    /// Bill of Lading Number (BOLNumber) is used for documenting shipment details in Less Than Truckload (LTL) shipments. See "OrderHeader.BOLNumber" property
    /// </summary>
    public string? BOLNumber { get; set; }

    public string? CustomerAddress { get; set; }

    public string? CustomerCity { get; set; }

    public string? CustomerCountry { get; set; }
    public string? CustomerNumber { get; set; }

    public string? CustomerState { get; set; }
    public string? CustomerZip { get; set; }
    public string? ProNumber { get; set; }

    public string? ShippingCarrier { get; set; }
    public string? Area { get; set; }
    /// <summary>
    /// 1.5.++
    /// </summary>
    public int PutawayZone { get; set; }
    public string? BatchName { get; set; }
    /// <summary>
    /// Nullable ids sit beside name strings (BatchName/BatchId,
    /// IntegrationStatus/IntegrationStatusId, Client/ClientId); nothing here ties each pair
    /// together.
    /// </summary>
    public int? BatchId { get; set; }
    public string? CartName { get; set; }
    public string? CartType { get; set; }
    public string? CompartmentName { get; set; }
    public int? IntegrationStatusId { get; set; }
    public string? IntegrationStatus { get; set; }
    public string? IntegrationMessage { get; set; }
    public int? ClientId { get; set; }
    public string? Client { get; set; }
}
