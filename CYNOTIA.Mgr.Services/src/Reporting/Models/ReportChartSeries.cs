namespace CYNOTIA.Mgr.Services.Reporting.Models;

/// <summary>One y series of a chart: its legend label and one value per x-axis label.</summary>
public class ReportChartSeries
{
    public string Label { get; set; } = string.Empty;
    public List<int> Values { get; set; } = [];
}
