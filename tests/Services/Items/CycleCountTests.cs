using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.CycleCounts.Reporting;
using CYNOTIA.Mgr.Services.CycleCounts.Reporting.Models;

using static CYNOTIA.Tests.Services.Items.ItemsHost;

namespace CYNOTIA.Tests.Services.Items;

/// <summary>J25 cycle counts. The CycleCountService files stay out of the build (README), so
/// ICycleCountService has no implementation; its count queries also run Dapper with SQL Server text.
/// What runs here is ICycleCountReportingService over the history rows that counts leave.</summary>
public class CycleCountTests
{
    [Fact]
    public async Task J25_count_that_finds_a_difference_shows_in_the_accuracy_report()
    {
        using var host = new ItemsHost();
        host.Items("CC1", "CC2");
        var today = DateTime.UtcNow;
        host.Db.HistoryLogs.AddRange(
            new HistoryLog { Type = HistoryLogRecordType.CycleCountComplete, ItemNumber = "CC1", Location1 = "L1", Qty1 = "10", Qty2 = "8", RecordDateTime = today },
            new HistoryLog { Type = HistoryLogRecordType.CycleCountComplete, ItemNumber = "CC2", Location1 = "L2", Qty1 = "5", Qty2 = "5", RecordDateTime = today },
            new HistoryLog { Type = HistoryLogRecordType.CycleCountPerformed, ItemNumber = "CC1", Location1 = "L1", Qty1 = "10", Qty2 = "8", RecordDateTime = today });
        await host.Db.SaveChangesAsync();
        var reports = new CycleCountReportingService(host.Db);

        var all = (await reports.GetCycleCountAccuracyAsync(new ReportCycleCountAccuracyFormData { AdjustmentsOnly = false })).Value;
        Assert.Equal((2, 2, 1, -2, 2), (all.TotalCounts, all.LocationsCounted, all.CountsMatched, all.TotalAdjusted, all.AbsoluteAdjusted));
        var adjusted = (await reports.GetCycleCountAccuracyAsync(new ReportCycleCountAccuracyFormData())).Value;
        Assert.Equal("CC1", Assert.Single(adjusted.Rows).ItemNumber);

        var rows = (await reports.GetCycleCountCompleteRowsAsync(today.AddDays(-1), null)).Value;
        Assert.Equal(3, rows.Count);
    }
}
