/*
 * Seeds sales orders with step timestamps into a ReportsHost database, runs
 * OrderStatusReportingService.GetDailyOrderStatusAsync over a date range, and checks the per-day
 * counts, totals and chart series it returns. The first test spreads four orders over two days and
 * an earlier day. The second checks the error types for a range with no orders and for a start
 * after the end.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Orders.Reporting;
using CYNOTIA.Mgr.Services.Orders.Reporting.Models;
using ErrorOr;

namespace CYNOTIA.Tests.Services.Reports;

/// <summary>J50 daily order status over the orders' step timestamps (EF LINQ, runs on SQLite); no
/// settings row, so the report's time zone is UTC.</summary>
public class OrderStatusReportTests
{
    [Fact]
    public async Task J50_daily_order_status_counts_the_steps_of_orders_on_two_days()
    {
        using var host = new ReportsHost();
        var day1 = new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc);
        var day2 = day1.AddDays(1);
        // Each timestamp counts on the day it falls in. Day 1 gets A and B placed and A started.
        // Day 2 gets C placed and started, and A's picking and completion. OLD lies ten days
        // before the range and counts nowhere.
        host.Seed(
            new SalesOrder { OrderNumber = "A", PlacedUtc = day1, InProgressUtc = day1.AddHours(1), PickingCompletedUtc = day2, CompletedUtc = day2.AddHours(2) },
            new SalesOrder { OrderNumber = "B", PlacedUtc = day1.AddHours(3) },
            new SalesOrder { OrderNumber = "C", PlacedUtc = day2, InProgressUtc = day2.AddHours(1) },
            new SalesOrder { OrderNumber = "OLD", PlacedUtc = day1.AddDays(-10) });
        var reports = new OrderStatusReportingService(host.Db);

        // EndDate is day 2 at midnight, yet day 2's morning steps are counted, so the end date
        // covers its whole day.
        var report = (await reports.GetDailyOrderStatusAsync(new ReportDailyOrderStatusFormData { StartDate = day1.Date, EndDate = day2.Date })).Value;

        Assert.Equal([(2, 1, 0, 0), (1, 1, 1, 1)], report.Days.Select(d => (d.Placed, d.Started, d.PickingCompleted, d.Completed)));
        // Totals are the column sums of the two day rows: 2 + 1 placed, 1 + 1 started.
        Assert.Equal((3, 2, 1, 1), (report.Totals.Placed, report.Totals.Started, report.Totals.PickingCompleted, report.Totals.Completed));
        Assert.Equal([2, 1], report.Chart.Series.Single(s => s.Label == "Placed").Values);
        Assert.Equal(2, report.Chart.Labels.Count);
    }

    [Fact]
    public async Task J50_daily_order_status_errors_for_an_empty_or_reversed_date_range()
    {
        using var host = new ReportsHost();
        host.Seed(new SalesOrder { OrderNumber = "A", PlacedUtc = new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc) });
        var reports = new OrderStatusReportingService(host.Db);

        var empty = await reports.GetDailyOrderStatusAsync(new ReportDailyOrderStatusFormData { StartDate = new DateTime(2026, 4, 1), EndDate = new DateTime(2026, 4, 5) });
        // The only order is a month before this range, so the answer is NotFound rather than an
        // empty table.
        Assert.Equal(ErrorType.NotFound, empty.FirstError.Type);
        var reversed = await reports.GetDailyOrderStatusAsync(new ReportDailyOrderStatusFormData { StartDate = new DateTime(2026, 4, 5), EndDate = new DateTime(2026, 4, 1) });
        // A start after the end is a Validation error, which keeps it apart from the NotFound of
        // an empty range.
        Assert.Equal(ErrorType.Validation, reversed.FirstError.Type);
    }
}
