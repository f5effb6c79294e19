/*
 * Builds the short pick summary. It refuses a window whose end is before its start, then loads
 * every performed short inside the window with the item of its order line. It groups those rows in
 * memory into one row per item and sorts them so the most-shorted items come first.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.PickTickets.Reporting.Models;

namespace CYNOTIA.Mgr.Services.PickTickets.Reporting;

/// <summary>
/// Written for IPickTicketReportingService (not shipped): the short pick summary sums the shorts
/// performed (<see cref="CYNOTIA.Mgr.Dom.Entities.PickTicketLineShortPerformed"/>) per item of the
/// shorted order line, inclusive at both ends of the window.
/// </summary>
public class PickTicketReportingService : IPickTicketReportingService
{
    private readonly ManagerContext _db;

    public PickTicketReportingService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<List<ShortPickSummaryDisplay>>> GetShortPickSummaryAsync(ReportShortPickSummaryFormData data)
    {
        // The check runs only when both ends are given, and equal ends pass, so a one-instant
        // window is allowed.
        if (data.StartDate is { } s && data.EndDate is { } e && e < s)
        {
            return Error.Validation("General.Validation", "End date can't be before start date.");
        }

        // Both ends compare against CreatedDateTime inclusively, so an end of midnight on a day
        // leaves out shorts made later that day.
        var rows = await _db.PickTicketLineShortsPerformed.AsNoTracking()
            .Where(sp => (data.StartDate == null || sp.CreatedDateTime >= data.StartDate)
                && (data.EndDate == null || sp.CreatedDateTime <= data.EndDate))
            .Select(sp => new
            {
                sp.ShortedQuantity,
                sp.PickTicketNumber,
                sp.CreatedDateTime,
                ItemNumber = sp.Short!.OrderLine!.ItemMaster.ItemNumber,
                ItemDescription = sp.Short.OrderLine.ItemMaster.ItemDescription
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // Grouping is by item number and description together, so one number seen with two
        // descriptions gives two rows. For example, shorts of 3 and 2 on tickets T1, T1 and T2
        // give ShortedQuantity 5, ShortCount 3 and PickTicketCount 2.
        return rows
            .GroupBy(r => new { r.ItemNumber, r.ItemDescription })
            .Select(g => new ShortPickSummaryDisplay
            {
                ItemNumber = g.Key.ItemNumber,
                ItemDescription = g.Key.ItemDescription,
                ShortedQuantity = g.Sum(r => r.ShortedQuantity),
                ShortCount = g.Count(),
                PickTicketCount = g.Select(r => r.PickTicketNumber).Distinct().Count(),
                LastShortedUtc = g.Max(r => r.CreatedDateTime)
            })
            .OrderByDescending(r => r.ShortedQuantity)
            .ThenBy(r => r.ItemNumber)
            .ToList();
    }
}
