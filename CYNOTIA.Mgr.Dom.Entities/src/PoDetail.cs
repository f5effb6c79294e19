/*
 * Models one line of a legacy purchase order. It belongs to a single PoHeader through the required
 * PoHeaderId and names one ItemMaster with an expected quantity, unit of measure and value. It
 * also collects the PoDetailReceipt rows recorded against it. Each use draws an Obsolete compiler
 * warning.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     PO Detail
/// </summary>
[Obsolete("Deprecated in favor of new receiving structure. Will be removed in a future version.")]
public class PoDetail : LegacyEntity
{
    public PoDetail()
    {
        PoHeader = null!;
        ItemMaster = null!;
        // Receipts start as an empty set, so a new detail can be added to or counted without a
        // null check.
        PoDetailReceipts = new HashSet<PoDetailReceipt>();
    }

    public PoDetailStatus Status { get; set; }

    public int LineNumber { get; set; }

    public int ExpectedQuantity { get; set; }

    public string? LineDescription { get; set; }

    public UOM UOM { get; set; }

    public decimal Value { get; set; }

    public string? HostId { get; set; }

    public string? CustomField1 { get; set; }

    public string? CustomField2 { get; set; }

    public string? CustomField3 { get; set; }

    public string? CustomField4 { get; set; }

    public DateTime? CustomField5 { get; set; }

    public int PoHeaderId { get; set; }

    public PoHeader PoHeader { get; set; }

    public int ItemMasterId { get; set; }

    public ItemMaster ItemMaster { get; set; }

    public ICollection<PoDetailReceipt> PoDetailReceipts { get; set; }
}
