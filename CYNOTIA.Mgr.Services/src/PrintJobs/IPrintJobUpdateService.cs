using ErrorOr;
using CYNOTIA.Mgr.Services.PrintJobs.Models;

namespace CYNOTIA.Mgr.Services.PrintJobs;

/// <summary>
/// Partial-update surface. Only fields present in <c>providedFields</c> are touched;
/// everything else is left untouched.
/// </summary>
public interface IPrintJobUpdateService
{
    /// <summary>
    /// Field names absent from providedFields are ignored even if the model carries values for
    /// them.
    /// </summary>
    Task<ErrorOr<Success>> PatchAsync(Guid printJobId, PatchPrintJob data, HashSet<string> providedFields);
}
