using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

/// <summary>
/// A purchase order line as received.
/// </summary>
public class AddReceivedPoLine
{
    /// <summary>
    /// Client line number. Must be unique within the PO.
    /// </summary>
    public int LineNumber { get; set; }

    /// <summary>
    /// Item number. Must match an existing item (not a bundle, alias or inactive item).
    /// </summary>
    public string ItemNumber { get; set; } = string.Empty;

    /// <summary>
    /// Expected quantity. Must not be negative.
    /// </summary>
    public int ExpectedQuantity { get; set; }

    /// <summary>
    /// Quantity actually received. Defaults to <see cref="ExpectedQuantity"/> when null.
    /// </summary>
    public int? ReceivedQuantity { get; set; }

    /// <summary>
    /// Unit of measure for <see cref="ReceivedQuantity"/>. Defaults to each; case requires the UOM
    /// to be enabled.
    /// </summary>
    public UOM UOM { get; set; }

    /// <summary>
    /// Lot number.
    /// </summary>
    public string? LotNumber { get; set; }

    /// <summary>
    /// Lot expiration date.
    /// </summary>
    public DateTime? LotExpirationDateTime { get; set; }

    /// <summary>
    /// Serial number.
    /// </summary>
    public string? SerialNumber { get; set; }

    /// <summary>
    /// Value of the goods.
    /// </summary>
    public decimal Value { get; set; }

    /// <summary>
    /// Line description.
    /// </summary>
    public string? LineDescription { get; set; }

    /// <summary>
    /// Host/ERP external ID for this line.
    /// </summary>
    public string? ExternalId { get; set; }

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
