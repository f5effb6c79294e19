using System.ComponentModel.DataAnnotations;
using CYNOTIA.Cmn.Services.LocalizationResources;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Models;

/// <summary>
/// A record of an individual PO line for an import, including any related information from associated
/// validation actions.
/// </summary>
public class ImportPoLine
{
    /// <summary>
    /// Only ItemNumber gets a default. The item flags below keep their default of false until
    /// validation fills them from the matched item.
    /// </summary>
    public ImportPoLine()
    {
        // Starts empty even though the property is nullable; the item number length limit comes
        // from Item.MaxLengthItemNumber.
        ItemNumber = string.Empty;
    }

    /// <summary>
    /// Line number on the PO.
    /// </summary>
    [DisplayName("LineNumber", typeof(GlobalMessages))]
    public int LineNumber { get; set; }

    /// <summary>
    /// Expected quantity to be received.
    /// </summary>
    [DisplayName("ExpectedQuantity", typeof(GlobalMessages))]
    public int ExpectedQuantity { get; set; }

    /// <summary>
    /// Value of the goods which may be managed or tracked in the warehouse.
    /// </summary>
    [DisplayName("Value", typeof(GlobalMessages))]
    public decimal Value { get; set; }

    /// <summary>
    /// Item number.
    /// </summary>
    [DisplayName("ItemNumber", typeof(GlobalMessages))]
    [MaxLength(ItemMaster.MaxLengthItemNumber)]
    public string? ItemNumber { get; set; }

    /// <summary>
    /// Item description.
    /// </summary>
    [DisplayName("ItemDescription", typeof(GlobalMessages))]
    [MaxLength(ItemMaster.MaxLengthDescription)]
    public string? ItemDescription { get; set; }

    /// <summary>
    /// True if the item requires a Lot Number.
    /// </summary>
    [DisplayName("ItemRequireLotNumber", typeof(GlobalMessages))]
    public bool ItemRequireLotNumber { get; set; }

    /// <summary>
    /// True if the item requires a Serial Number.
    /// </summary>
    [DisplayName("ItemRequireSerialNumber", typeof(GlobalMessages))]
    public bool ItemRequireSerialNumber { get; set; }

    /// <summary>
    /// True if the item requires a production date.
    /// </summary>
    [DisplayName("ItemRequiresProductionDate", typeof(GlobalMessages))]
    public bool ItemRequiresProductionDate { get; set; }

    /// <summary>
    /// Item case quantity.
    /// </summary>
    [DisplayName("ItemCaseQuantity", typeof(GlobalMessages))]
    public int? ItemCaseQuantity { get; set; }

    /// <summary>
    /// Line external ID.
    /// </summary>
    [DisplayName("ExternalId", typeof(GlobalMessages))]
    [MaxLength(25)]
    public string? ExternalId { get; set; }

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
}
