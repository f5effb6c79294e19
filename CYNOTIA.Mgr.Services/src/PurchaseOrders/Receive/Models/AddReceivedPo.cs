using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

/// <summary>
/// Request model for receiving an already-arrived purchase order. Unlike <see cref="PurchaseOrders.Models.AddOrUpdatePo"/>
/// (which adds or updates a PO for later receipt), this creates the PO and records it as received in a
/// single call, posting inventory via the standard receive/put-away path.
/// </summary>
public class AddReceivedPo
{
    /// <summary>
    /// Client purchase order number. Required.
    /// </summary>
    public string PoNumber { get; set; } = string.Empty;

    /// <summary>
    /// Type of purchase order.
    /// </summary>
    public PoHeaderType PoType { get; set; }

    /// <summary>
    /// Bill of lading / tracking number.
    /// </summary>
    public string? BolNumber { get; set; }

    /// <summary>
    /// Vendor name.
    /// </summary>
    public string? VendorName { get; set; }

    /// <summary>
    /// Client (warehouse) external ID. Required when using the Client Portal.
    /// </summary>
    public string? Client { get; set; }

    /// <summary>
    /// Host/ERP external ID for this PO. If supplied, it is checked against existing POs and the
    /// usual AppSetting rules apply (reject, or downgrade to a warning and clear it).
    /// </summary>
    public string? ExternalId { get; set; }

    /// <summary>
    /// External warehouse name the goods were delivered to.
    /// </summary>
    public string? FacilityName { get; set; }

    /// <summary>
    /// Date the PO record was created in the host system.
    /// </summary>
    public DateTime? CreateDateTime { get; set; }

    /// <summary>
    /// Date the shipment was expected.
    /// </summary>
    public DateTime? ExpectedDateTime { get; set; }

    /// <summary>
    /// Destination for the received goods. Exactly one of <see cref="AddReceivedPoDestination.LocationName"/>
    /// or <see cref="AddReceivedPoDestination.CartLabel"/> must be supplied.
    /// </summary>
    public AddReceivedPoDestination Destination { get; set; } = new();

    /// <summary>
    /// Purchase order lines.
    /// </summary>
    public List<AddReceivedPoLine> PoLines { get; set; } = [];

    /// <summary>
    /// Custom field 1.
    /// </summary>
    public string? CustomField1 { get; set; }

    /// <summary>
    /// Custom field 2.
    /// </summary>
    public string? CustomField2 { get; set; }

    /// <summary>
    /// Custom field 3.
    /// </summary>
    public string? CustomField3 { get; set; }

    /// <summary>
    /// Custom field 4.
    /// </summary>
    public string? CustomField4 { get; set; }

    /// <summary>
    /// Custom field 5.
    /// </summary>
    public DateTime? CustomField5 { get; set; }
}
