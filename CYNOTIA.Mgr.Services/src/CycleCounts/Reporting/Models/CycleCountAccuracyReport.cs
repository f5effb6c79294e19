/*
 * Holds a cycle-count accuracy summary over a date range, with overall totals, nullable rates and
 * per-item rows.
 */
namespace CYNOTIA.Mgr.Services.CycleCounts.Reporting.Models;

public class CycleCountAccuracyReport
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }

    public string TimeZoneName { get; set; } = string.Empty;

    /// <summary>
    /// Read alongside TimeZoneName, which names the zone this local time is in.
    /// </summary>
    public DateTime GeneratedLocal { get; set; }

    public int TotalCounts { get; set; }
    public int LocationsCounted { get; set; }
    public int TotalPreviousUnits { get; set; }
    public int TotalUnitsCounted { get; set; }
    public int TotalAdjusted { get; set; }
    public int AbsoluteAdjusted { get; set; }
    public int ItemsCounted { get; set; }
    public int ItemsAdjusted { get; set; }
    public int CountsMatched { get; set; }
    /// <summary>
    /// Nullable, so a rate can stay unset instead of being forced to a number.
    /// </summary>
    public decimal? CountAccuracyRate { get; set; }
    public int UnitVarianceBasis { get; set; }
    public decimal? UnitAccuracyRate { get; set; }
    public decimal? ItemAccuracyRate { get; set; }

    /// <summary>
    /// Kept apart from Rows, so it can differ from Rows.Count.
    /// </summary>
    public int TotalRowCount { get; set; }
    public bool AdjustmentsOnly { get; set; }

    public List<CycleCountAccuracyRow> Rows { get; set; } = new();
}
