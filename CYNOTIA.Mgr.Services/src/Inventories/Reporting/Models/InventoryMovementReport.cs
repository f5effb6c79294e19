using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

public class InventoryMovementReport
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }

    /// <summary>
    /// Units in and out per item over the window, summed from the rows.
    /// </summary>
    public int TotalUnitsIn { get; set; }
    public int TotalUnitsOut { get; set; }

    public List<InventoryMovementRow> Rows { get; set; } = new();
}

/// <summary>
/// One stock-changing history entry.
/// </summary>
public class InventoryMovementRow
{
    public DateTime RecordDateTime { get; set; }
    public HistoryLogRecordType Type { get; set; }
    public string? ItemNumber { get; set; }
    public string? ItemDescription { get; set; }
    public string? FromLocation { get; set; }
    public string? ToLocation { get; set; }
    public string? Lot { get; set; }
    public int Quantity { get; set; }
    public string? User { get; set; }
    public string? ReasonCode { get; set; }
}
