/*
 * Holds one completed cycle-count record, with its item, quantities, location, zone and facility
 * details, the user, time, record type and custom fields.
 */
namespace CYNOTIA.Mgr.Services.CycleCounts.Reporting.Models;

public class CycleCountCompleteRow
{
    public int Id { get; set; }
    public int? ItemId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string? ItemDescription { get; set; }
    public int Qty1 { get; set; }
    public int Qty2 { get; set; }
    /// <summary>
    /// Stored as a plain value; nothing in this class keeps it in step with Qty1 and Qty2.
    /// </summary>
    public int DeltaQty { get; set; }
    public string? Location1 { get; set; }
    public int? LocationId { get; set; }
    public string? Zone { get; set; }
    public string? ZoneCategories { get; set; }
    public string? Facility { get; set; }
    /// <summary>
    /// User starts as an empty string, while UserId may be null.
    /// </summary>
    public string User { get; set; } = string.Empty;
    public int? UserId { get; set; }
    public DateTime RecordDateTime { get; set; }
    public string RecordType { get; set; } = string.Empty;
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
}
