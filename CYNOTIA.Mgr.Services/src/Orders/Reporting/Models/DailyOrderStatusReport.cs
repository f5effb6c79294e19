using CYNOTIA.Mgr.Services.Reporting.Models;

namespace CYNOTIA.Mgr.Services.Orders.Reporting.Models;

/// <summary>
/// Orders placed, started, picked and completed on each day of a window, in the tenant's time zone.
/// </summary>
public class DailyOrderStatusReport
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public DateTime GeneratedLocal { get; set; }
    public string TimeZoneName { get; set; } = string.Empty;

    /// <summary>One row per day of the window, days without activity included, oldest first.</summary>
    public List<DailyOrderStatusRow> Days { get; set; } = [];

    /// <summary>The sums of the day rows; its Date is the start date.</summary>
    public DailyOrderStatusRow Totals { get; set; } = new();

    /// <summary>One label per day and one series per status.</summary>
    public ReportChartData Chart { get; set; } = new();
}

/// <summary>
/// How many orders reached each step on one day.
/// </summary>
public class DailyOrderStatusRow
{
    public DateTime Date { get; set; }
    public int Placed { get; set; }
    public int Started { get; set; }
    public int PickingCompleted { get; set; }
    public int Completed { get; set; }
}
