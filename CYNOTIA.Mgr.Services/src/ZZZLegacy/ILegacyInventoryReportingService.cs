using ErrorOr;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Deprecated legacy inventory reporting service.
/// </summary>
[Obsolete]
public interface ILegacyInventoryReportingService
{
    /// <summary>
    /// Builds the legacy inventory summary from the submitted report form data.
    /// </summary>
    Task<ErrorOr<List<LegacyInventoryDisplay>>> GetInventorySummaryAsync(LegacyReportInventorySummaryFormData data);
}
