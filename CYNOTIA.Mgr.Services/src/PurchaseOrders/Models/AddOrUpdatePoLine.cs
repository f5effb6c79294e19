using System.ComponentModel.DataAnnotations;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Models;

/// <summary>
/// One line on an AddOrUpdatePo. The item is identified by ItemId, not by item number, so it must
/// be resolved before this is built.
/// </summary>
public class AddOrUpdatePoLine
{
    /// <summary>
    ///     CYNOTIA PO Detail id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    ///     Client line number.
    /// </summary>
    [Required]
    public int LineNumber { get; set; }

    /// <summary>
    ///     Current CYNOTIA Purchase Order line status.
    /// </summary>
    public PoDetailStatus Status { get; set; }

    /// <summary>
    ///     The id of the item being delivered in this PO line.
    /// </summary>
    public int ItemId { get; set; }

    /// <summary>
    ///     Expected quantity of this item being delivered.
    /// </summary>
    public int ExpectedQuantity { get; set; }

    /// <summary>
    ///     Value of the goods being delivered.
    /// </summary>
    public decimal Value { get; set; }

    /// <summary>
    ///     The Id of this purchase order line in the client ERP system.
    /// </summary>
    public string? ExternalId { get; set; }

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
}
