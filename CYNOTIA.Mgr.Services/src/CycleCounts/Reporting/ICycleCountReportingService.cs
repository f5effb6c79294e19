using ErrorOr;
using CYNOTIA.Mgr.Services.CycleCounts.Reporting.Models;

namespace CYNOTIA.Mgr.Services.CycleCounts.Reporting;

/// <summary>
/// Read-only cycle count reports.
/// </summary>
public interface ICycleCountReportingService
{
    /// <summary>
    /// Gets the completed cycle count rows within the given date range.
    /// </summary>
    /// <param name="start">Start of the range.</param>
    /// <param name="end">End of the range, or <c>null</c> for an open-ended range.</param>
    Task<ErrorOr<List<CycleCountCompleteRow>>> GetCycleCountCompleteRowsAsync(DateTime start, DateTime? end);

    /// <summary>
    /// Builds the cycle count accuracy report for the supplied form data.
    /// </summary>
    /// <param name="data">The report criteria.</param>
    Task<ErrorOr<CycleCountAccuracyReport>> GetCycleCountAccuracyAsync(ReportCycleCountAccuracyFormData data);
}
