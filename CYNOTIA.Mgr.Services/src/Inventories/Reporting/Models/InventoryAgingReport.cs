namespace CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

public class InventoryAgingReport
{
    public DateTime AsOfUtc { get; set; }
    public InventoryAgingGrain Grain { get; set; }
    public InventoryAgingDateType DateType { get; set; }

    /// <summary>
    /// One label per bucket, such as "0-30", "31-60" and "90+".
    /// </summary>
    public List<string> Buckets { get; set; } = new();

    public List<InventoryAgingRow> Rows { get; set; } = new();
}

/// <summary>
/// One item (Summary) or one item at one location (LocationDetails).
/// </summary>
public class InventoryAgingRow
{
    public int ItemId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string? ItemDescription { get; set; }
    public string? Location { get; set; }
    public int Quantity { get; set; }
    public DateTime? OldestDate { get; set; }
    public int? OldestAgeDays { get; set; }

    /// <summary>
    /// Quantity per bucket, in the order of InventoryAgingReport.Buckets.
    /// </summary>
    public List<int> BucketQuantities { get; set; } = new();
}
