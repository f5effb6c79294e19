using System.ComponentModel.DataAnnotations;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Models;

/// <summary>
/// Model for adding a new PO or updating an existing one; whether it is an add or an update depends
/// on Id.
/// </summary>
public class AddOrUpdatePo
{
    /// <summary>
    /// Sets the required members to empty values so a new instance never holds null for them.
    /// </summary>
    public AddOrUpdatePo()
    {
        // Empty, not null, so the Required check rejects it unless a caller sets a real number.
        PoNumber = string.Empty;
        // Starts with an empty line list; Required only catches a null list, so an empty one still
        // passes.
        PoLines = new();
    }

    /// <summary>
    /// CYNOTIA PO id. Either blank, 0 or null means new PO.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Client purchase order number.
    /// </summary>
    [Required]
    public string PoNumber { get; set; }

    /// <summary>
    /// CYNOTIA purchase order type.
    /// </summary>
    public PoHeaderType PoType { get; set; }

    /// <summary>
    /// Current CYNOTIA Purchase Order Status.
    /// </summary>
    public PoHeaderStatus Status { get; set; }

    /// <summary>
    /// True if it's a blind purchase order. False otherwise. Default to false;
    /// </summary>
    public bool BlindPo { get; set; }

    /// <summary>
    /// A combination of numbers and letters that identifies a specific carrier. Also referred to as Carrier Tracking
    /// Number PRO Number or Tracking Number
    /// </summary>
    public string BolNumber { get; set; }

    /// <summary>
    /// The name of this PO's vendor.
    /// </summary>
    public string VendorName { get; set; }

    /// <summary>
    /// The FacilityId of the warehouse to which the goods were delivered.
    /// </summary>
    public Guid? FacilityId { get; set; }

    /// <summary>
    /// The id of the CYNOTIA client associated with this purchase order.
    /// </summary>
    public int? ClientId { get; set; }

    /// <summary>
    /// The Id of this purchase order in the client ERP system.
    /// </summary>
    public string? ExternalId { get; set; }

    /// <summary>
    /// The date time the client expect to receive the shipment.
    /// </summary>
    public DateTime? ExpectedDateTime { get; set; }

    /// <summary>
    /// Custom field 1
    /// </summary>
    public string? CustomField1 { get; set; }

    /// <summary>
    /// Custom field 2
    /// </summary>
    public string? CustomField2 { get; set; }

    /// <summary>
    /// Custom field 3
    /// </summary>
    public string? CustomField3 { get; set; }

    /// <summary>
    /// Custom field 4
    /// </summary>
    public string? CustomField4 { get; set; }

    /// <summary>
    /// Custom field 5
    /// </summary>
    public DateTime? CustomField5 { get; set; }

    /// <summary>
    /// Purchase order lines.
    /// </summary>
    [Required]
    public List<AddOrUpdatePoLine> PoLines { get; set; }
}
