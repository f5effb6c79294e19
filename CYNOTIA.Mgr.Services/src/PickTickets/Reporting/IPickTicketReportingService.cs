using ErrorOr;
using CYNOTIA.Mgr.Services.PickTickets.Reporting.Models;

namespace CYNOTIA.Mgr.Services.PickTickets.Reporting;

/// <summary>
/// Reporting service for pick ticket data.
/// </summary>
public interface IPickTicketReportingService
{
    /// <summary>
    /// Gets the Short Pick Summary report data.
    /// </summary>
    Task<ErrorOr<List<ShortPickSummaryDisplay>>> GetShortPickSummaryAsync(ReportShortPickSummaryFormData data);
}
