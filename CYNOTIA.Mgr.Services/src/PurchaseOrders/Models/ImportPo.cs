using System.ComponentModel.DataAnnotations;
using CYNOTIA.Cmn.Services.LocalizationResources;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Models;

/// <summary>
/// A record of a PO import, with a list of <see cref="ImportPoLine"/> as its lines.
/// </summary>
public class ImportPo
{
    /// <summary>
    /// Defaults keep the required strings and the line list from being null when the import does
    /// not fill them.
    /// </summary>
    public ImportPo()
    {
        // MaxLength(25) on this field applies only when validation runs; the empty default passes
        // it.
        PoNumber = string.Empty;
        // Client has no nullable marker, unlike the other text fields, so it starts empty rather
        // than null.
        Client = string.Empty;
        // PoLines is declared nullable but starts as an empty list, so a null value means the list
        // was cleared after construction.
        PoLines = new();
    }

    /// <summary>
    /// PO number.
    /// </summary>
    [DisplayName("PoNumber", typeof(GlobalMessages))]
    [MaxLength(25)]
    public string PoNumber { get; set; }

    /// <summary>
    /// Type of purchase order
    /// </summary>
    [DisplayName("PoType", typeof(GlobalMessages))]
    public PoHeaderType PoType { get; set; }

    /// <summary>
    /// Bill of lading number.
    /// </summary>
    [DisplayName("BolNumber", typeof(GlobalMessages))]
    [MaxLength(30)]
    public string? BolNumber { get; set; }

    /// <summary>
    /// Vendor name.
    /// </summary>
    [DisplayName("VendorName", typeof(GlobalMessages))]
    [MaxLength(45)]
    public string? VendorName { get; set; }

    /// <summary>
    /// Client external ID.
    /// </summary>
    [DisplayName("Client", typeof(GlobalMessages))]
    [MaxLength(25)]
    public string Client { get; set; }

    /// <summary>
    /// Host external ID.
    /// </summary>
    [DisplayName("ExternalId", typeof(GlobalMessages))]
    [MaxLength(25)]
    public string? ExternalId { get; set; }

    /// <summary>
    /// Date the PO was created.
    /// </summary>
    [DisplayName("CreateDateTime", typeof(GlobalMessages))]
    public DateTime? CreateDateTime { get; set; }

    /// <summary>
    /// Expected delivery date.
    /// </summary>
    [DisplayName("ExpectedDateTime", typeof(GlobalMessages))]
    public DateTime? ExpectedDateTime { get; set; }

    /// <summary>
    /// Custom field 1
    /// </summary>
    [DisplayName("CustomField1", typeof(GlobalMessages))]
    public string? CustomField1 { get; set; }

    /// <summary>
    /// Custom field 2
    /// </summary>
    [DisplayName("CustomField2", typeof(GlobalMessages))]
    public string? CustomField2 { get; set; }

    /// <summary>
    /// Custom field 3
    /// </summary>
    [DisplayName("CustomField3", typeof(GlobalMessages))]
    public string? CustomField3 { get; set; }

    /// <summary>
    /// Custom field 4
    /// </summary>
    [DisplayName("CustomField4", typeof(GlobalMessages))]
    public string? CustomField4 { get; set; }

    /// <summary>
    /// Custom field 5
    /// </summary>
    [DisplayName("CustomField5", typeof(GlobalMessages))]
    public DateTime? CustomField5 { get; set; }

    /// <summary>
    /// A list of <see cref="ImportPoLine"/> representing the individual lines on this PO.
    /// </summary>
    public List<ImportPoLine>? PoLines { get; set; }
}
