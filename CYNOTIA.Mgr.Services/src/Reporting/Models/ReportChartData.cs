namespace CYNOTIA.Mgr.Services.Reporting.Models;

/// <summary>What a chart is drawn from: x-axis labels and one or more y series.</summary>
public class ReportChartData
{
    public List<string> Labels { get; set; } = [];
    public List<ReportChartSeries> Series { get; set; } = [];

    /// <summary>
    /// The caller's lists are used directly, so values must line up one to one with labels or the
    /// series will be misaligned.
    /// </summary>
    public static ReportChartData Single(List<string> labels, string seriesLabel,
        List<int> values) => new()
    {
        Labels = labels,
        Series = [new ReportChartSeries { Label = seriesLabel, Values = values }],
    };
}
