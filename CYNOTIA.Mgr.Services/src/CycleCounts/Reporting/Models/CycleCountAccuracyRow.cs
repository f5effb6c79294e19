/*
 * Holds the accuracy figures for one item. They use the same measures as the report-level totals.
 */
namespace CYNOTIA.Mgr.Services.CycleCounts.Reporting.Models;

public class CycleCountAccuracyRow
{
    public int? ItemId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string? ItemDescription { get; set; }

    public int TotalCounts { get; set; }
    public int LocationsCounted { get; set; }
    public int TotalUnitsCounted { get; set; }
    public int TotalAdjusted { get; set; }
    public int AbsoluteAdjusted { get; set; }
    public int CountsMatched { get; set; }
    /// <summary>
    /// Nullable like the report's rates, so it can be left unset for an item.
    /// </summary>
    public decimal? CountAccuracyRate { get; set; }
    public int UnitVarianceBasis { get; set; }
    public decimal? UnitAccuracyRate { get; set; }
}
