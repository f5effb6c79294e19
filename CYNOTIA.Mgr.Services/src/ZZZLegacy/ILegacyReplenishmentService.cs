/*
 * Declares an obsolete replenishment contract covering task planning and listing, assigning tasks
 * to a user and device, looking up putaway locations, and the worker flow of scanning, committing
 * picks and completing puts. Most members return ErrorOr results, so callers check IsError before
 * reading a value, while IsAssignedTaskAsync and GetAllTasksAsync return plain values.
 * CommitTasksAsync and CompletePutAsync also take caller-supplied delegates for pick-complete and
 * put-complete events, so how those events are delivered stays with the caller.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete("Use IReplenishmentService for the new (Facility-based, FulfillableConsolidationLine-driven) replenishment flow.")]
public interface ILegacyReplenishmentService
{
    Task<ErrorOr<IEnumerable<LegacyProposedReplenTask>>> GenerateTasksForPlannerAsync(LegacyGetPlannerTaskOptions data);
    Task<bool> IsAssignedTaskAsync(int userId, int deviceId);
    
    Task<ErrorOr<LegacyAvailableReplenTaskInfo>> GetInfoForAvailableTasksAsync(int userId);
    Task<IEnumerable<ReplenishmentTask>> GetAllTasksAsync();
    Task<ErrorOr<IEnumerable<LegacyAvailableReplenTask>>> GetAvailableTasksAsync(int userId);
    Task<ErrorOr<IEnumerable<LegacyAssignedReplenTask>>> GetAssignedTasksAsync(int userId, int deviceId);
    Task<ErrorOr<int>> CreateTaskAsync(LegacyReplenCreateTask data);
    /// <summary>
    /// Moves many tasks to one location in a single call and carries an updatedBy name for the
    /// change.
    /// </summary>
    Task<ErrorOr<int>> ChangeAssignedLocationAsync(IEnumerable<int> taskIds, int locationId, string updatedBy);
    Task<ErrorOr<int>> AssignTasksAsync(int userId, int deviceId, IEnumerable<int> taskIds);
    Task<ErrorOr<int>> QuickAssignPriorityTasksAsync(int userId, int deviceId);
    /// <summary>
    /// Takes the location by name rather than by id, unlike the other location-based members.
    /// </summary>
    Task<ErrorOr<int>> QuickAssignNearbyTasksAsync(int userId, int deviceId, string locationName);

    #region Putaway
    
    Task<ErrorOr<IEnumerable<LegacyReplenPutawayTask>>> GetPutawayTasksAsync(LegacyGetPutawayTasks data);
    Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetSuggestedPutawayLocationsAsync(LegacyGetSuggestedPutawayLocations data);
    /// <summary>
    /// Shares both its argument and result types with GetSuggestedPutawayLocationsAsync, so callers
    /// choose between the two by name alone.
    /// </summary>
    Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetAllSuggestedPutawayLocationsAsync(LegacyGetSuggestedPutawayLocations data);
    Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetEmptyPutawayLocationsAsync(LegacyGetEmptyPutawayLocations data);
    Task<ErrorOr<ReplenPutawayLocation>> GetPutawayLocationAsync(LegacyGetPutawayLocation data);
    
    #endregion
    
    #region Worker
    
    Task<ErrorOr<IEnumerable<ReplenLocation>>> GetReplenLocationsAsync(LegacyGetReplenLocations data);
    Task<ErrorOr<IEnumerable<ReplenLocationItem>>> GetReplenInventoryAsync(LegacyGetReplenInventory data);
    Task<ErrorOr<LegacyReplenPickLocation>> InitPickLocScanAsync(LegacyInitPickLocScanData data);
    Task<ErrorOr<IEnumerable<LegacyReplenLocOverrideInventory>>> GetLocOverrideInventoryAsync(LegacyGetLocOverrideInventoryData data);
    /// <summary>
    /// The delegate receives a ReplenishmentPickComplete value, which keeps the dispatch of that
    /// event outside this service.
    /// </summary>
    Task<ErrorOr<Success>> CommitTasksAsync(LegacyCommitReplenTasksData data, Action<ReplenishmentPickComplete> pickCompleteHostTrigger);
    Task<ErrorOr<bool>> LotVerifyScanAsync(string lotNumber);
    Task<ErrorOr<Success>> CompletePutAsync(LegacyCompletePutData data, Action<ReplenishmentPutComplete> putCompleteHostTrigger);
    #endregion
}
