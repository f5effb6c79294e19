using ErrorOr;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.PrintJobs.Models;

namespace CYNOTIA.Mgr.Services.PrintJobs;

/// <summary>
/// Business logic for creating, updating, and deleting Print Jobs.
/// </summary>
public interface IPrintJobService
{
    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdatePrintJob data, string createdBy);
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdatePrintJob data, string updatedBy);
    Task<ErrorOr<Success>> DeleteAsync(Guid printJobId);
    /// <summary>
    /// Bulk delete that can be cancelled, unlike the single delete.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(IReadOnlyList<Guid> printJobIds, CancellationToken cancellationToken = default);
    /// <summary>
    /// Queues a reprint of a print job.
    /// <paramref name="reprintTrigger"/> is supplied by the caller.
    /// </summary>
    Task<ErrorOr<Success>> ReprintAsync(Guid printJobId, Action<PrintJobReprint> reprintTrigger);
}
