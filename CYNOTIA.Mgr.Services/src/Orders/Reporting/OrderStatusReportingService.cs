/*
 * Builds the daily order status report for a span of tenant-local days. It resolves the tenant's
 * zone and turns the requested dates into a half-open UTC window. It then fetches only the four
 * step stamps of orders that have any stamp inside that window. Each stamp is bucketed into its
 * local day, and the day rows are summed into totals and chart series.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.Orders.Reporting.Models;
using CYNOTIA.Mgr.Services.Reporting;
using CYNOTIA.Mgr.Services.Reporting.Models;

namespace CYNOTIA.Mgr.Services.Orders.Reporting;

/// <summary>
/// Builds the daily order status report from the step timestamps on the orders
/// (PlacedUtc, InProgressUtc, PickingCompletedUtc, CompletedUtc).
/// </summary>
public class OrderStatusReportingService : IOrderStatusReportingService
{
    private readonly ManagerContext _db;

    public OrderStatusReportingService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<DailyOrderStatusReport>> GetDailyOrderStatusAsync(ReportDailyOrderStatusFormData data)
    {
        var timeZone = await ReportClock.ResolveTenantZoneAsync(_db).ConfigureAwait(false);

        // As the cycle count report: without dates the last seven days up to and including today.
        var now = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);
        var endDate = (data.EndDate ?? now).Date;
        // With no dates, endDate is today's local date and startDate six days earlier, which gives
        // seven rows. A start date given alone still ends today, so a start date in the future
        // fails the check below.
        var startDate = (data.StartDate ?? endDate.AddDays(-6)).Date;

        if (startDate > endDate)
            return Error.Validation("General.Validation", "The start date must fall on or before the end date.");

        // [startUtc, endUtc): the whole tenant days start..end.
        var startUtc = ReportClock.ToUtc(startDate, timeZone);
        // The end bound is the local midnight after endDate, converted to UTC, so a stamp late on
        // the last day still falls inside the window.
        var endUtc = ReportClock.ToUtc(endDate.AddDays(1), timeZone);

        // An order is fetched when any one of its steps lies in the window. The projection keeps
        // just the four stamps.
        var orders = await _db.Orders.AsNoTracking()
            .Where(o => (o.PlacedUtc >= startUtc && o.PlacedUtc < endUtc)
                || (o.InProgressUtc >= startUtc && o.InProgressUtc < endUtc)
                || (o.PickingCompletedUtc >= startUtc && o.PickingCompletedUtc < endUtc)
                || (o.CompletedUtc >= startUtc && o.CompletedUtc < endUtc))
            .Select(o => new { o.PlacedUtc, o.InProgressUtc, o.PickingCompletedUtc, o.CompletedUtc })
            .ToListAsync()
            .ConfigureAwait(false);

        // A window with no matching orders returns NotFound rather than a report full of zero
        // rows.
        if (orders.Count == 0)
            return Error.NotFound("General.NotFound", "No order changed status in the selected dates.");

        // One row per day: a start equal to the end gives one row, and a start six days back gives
        // seven.
        var days = Enumerable.Range(0, (endDate - startDate).Days + 1)
            .Select(d => new DailyOrderStatusRow { Date = startDate.AddDays(d) })
            .ToList();

        // A step stamped outside the window is not counted, even when another step of the same
        // order falls inside it.
        DailyOrderStatusRow? DayOf(DateTime? utc)
        {
            if (utc is not { } at || at < startUtc || at >= endUtc)
                return null;
            // SpecifyKind marks the stamp as UTC, so ConvertTimeFromUtc accepts it whatever Kind
            // it came back with.
            var local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(at, DateTimeKind.Utc), timeZone).Date;
            // The window check above keeps the index inside the rows: a stamp on the third local
            // day maps to days[2].
            return days[(local - startDate).Days];
        }

        // One order can raise up to four counters, each on the day of its own step.
        foreach (var order in orders)
        {
            if (DayOf(order.PlacedUtc) is { } placed) placed.Placed++;
            if (DayOf(order.InProgressUtc) is { } started) started.Started++;
            if (DayOf(order.PickingCompletedUtc) is { } picked) picked.PickingCompleted++;
            if (DayOf(order.CompletedUtc) is { } completed) completed.Completed++;
        }

        // TimeZoneName holds the zone's standard name even during daylight saving time. Chart
        // labels use month/day.
        return new DailyOrderStatusReport
        {
            StartDate = startDate,
            EndDate = endDate,
            GeneratedLocal = now,
            TimeZoneName = timeZone.StandardName,
            Days = days,
            Totals = new DailyOrderStatusRow
            {
                Date = startDate,
                Placed = days.Sum(d => d.Placed),
                Started = days.Sum(d => d.Started),
                PickingCompleted = days.Sum(d => d.PickingCompleted),
                Completed = days.Sum(d => d.Completed),
            },
            Chart = new ReportChartData
            {
                Labels = days.Select(d => d.Date.ToString("MM/dd")).ToList(),
                Series =
                [
                    new ReportChartSeries { Label = "Placed", Values = days.Select(d => d.Placed).ToList() },
                    new ReportChartSeries { Label = "Started", Values = days.Select(d => d.Started).ToList() },
                    new ReportChartSeries { Label = "Picked", Values = days.Select(d => d.PickingCompleted).ToList() },
                    new ReportChartSeries { Label = "Completed", Values = days.Select(d => d.Completed).ToList() },
                ],
            },
        };
    }
}
