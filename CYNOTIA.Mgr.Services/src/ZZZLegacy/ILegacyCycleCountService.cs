/*
 * Declares a legacy cycle count API that creates tasks for item, location or inventory ids, with
 * an optional device id.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete("This is used for WMS Fusion only.")]
public interface ILegacyCycleCountService
{
    Task<ErrorOr<int>> CreateTasksForItemsAsync(IEnumerable<int> itemIds, int? deviceId);

    Task<ErrorOr<int>> CreateTasksForLocationsAsync(IEnumerable<int> locationIds, int? deviceId);

    Task<ErrorOr<int>> CreateTasksForInventoriesAsync(IEnumerable<int> inventoryIds, int? deviceId);

    /// <summary>
    /// Returns a LegacyImportResponse for one record instead of an ErrorOr.
    /// </summary>
    Task<LegacyImportResponse> CreateTaskAsync(LegacyImportWorkQueueRecord record);
}
