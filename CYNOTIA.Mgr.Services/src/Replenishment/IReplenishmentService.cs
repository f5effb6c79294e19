using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment;

/// <summary>
/// Contract for replenishment planning, task assignment to a user and device, pick and putaway
/// scans, and commits that fire host triggers.
/// </summary>
public interface IReplenishmentService
{
    Task<ErrorOr<IEnumerable<ProposedReplenTask>>> GenerateTasksForPlannerAsync(GetPlannerTaskOptions data);
    /// <summary>
    /// Keyed on the pair of user and device, so one user on two devices is checked per device.
    /// </summary>
    Task<bool> IsAssignedTaskAsync(int userId, int deviceId);
    Task<ErrorOr<AvailableReplenTaskInfo>> GetInfoForAvailableTasksAsync(int userId);
    /// <summary>
    /// Lists tasks the user could claim; AssignTasksAsync or the quick-assign methods are what bind
    /// them to a device.
    /// </summary>
    Task<ErrorOr<IEnumerable<AvailableReplenTask>>> GetAvailableTasksAsync(int userId);
    /// <summary>
    /// Same user and device pairing as IsAssignedTaskAsync; tasks held on another device are not
    /// implied to be returned.
    /// </summary>
    Task<ErrorOr<IEnumerable<AssignedReplenTask>>> GetAssignedTasksAsync(int userId, int deviceId);

    /// <summary>
    /// Creates a new replenishment task
    /// </summary>
    /// <param name="data">Create task data</param>
    Task<ErrorOr<int>> CreateTaskAsync(ReplenCreateTask data);

    /// <summary>
    /// Changes the assigned location for a list of tasks
    /// </summary>
    /// <param name="taskIds">Identifiers of tasks to adjust</param>
    /// <param name="locationId">Identifier of location to adjust to</param>
    /// <param name="updatedBy">User requesting the change</param>
    Task<ErrorOr<int>> ChangeAssignedLocationAsync(IEnumerable<int> taskIds, int locationId, string updatedBy);

    /// <summary>
    /// Assigns a task to a user
    /// </summary>
    /// <param name="userId">Identifier of user assigning the task</param>
    /// <param name="deviceId">Identifier of the device id being assigned to the task</param>
    /// <param name="taskIds">Tasks to assign to the user</param>
    Task<ErrorOr<int>> AssignTasksAsync(int userId, int deviceId, IEnumerable<int> taskIds);

    /// <summary>
    /// Works the replen queue and assigns tasks to the user based on the priority
    /// </summary>
    /// <param name="userId">Identifier of the user QA'ing the tasks</param>
    /// <param name="deviceId">Identifier of the device id being assigned to the task</param>
    /// <returns>Total tasks created</returns>
    Task<ErrorOr<int>> QuickAssignPriorityTasksAsync(int userId, int deviceId);
    
    /// <summary>
    /// Finds tasks with the same row or a row 
    /// </summary>
    /// <param name="locationName">Location we are offsetting.  Could be a row name, row isle+rack combo but WILL increment the aisle if no tasks are found</param>
    /// <returns>Total tasks created</returns>
    Task<ErrorOr<int>> QuickAssignNearbyTasksAsync(int userId, int deviceId, string locationName);

    /// <summary>
    /// Each putaway lookup takes a single request object, so new filters can be added without
    /// breaking callers.
    /// </summary>
    Task<ErrorOr<IEnumerable<ReplenPutawayTask>>> GetPutawayTasksAsync(GetPutawayTasks data);
    Task<ErrorOr<IEnumerable<ReplenPutawaySuggestedLocation>>> GetSuggestedPutawayLocationsAsync(GetSuggestedPutawayLocations data);
    /// <summary>
    /// Shares its request type with GetSuggestedPutawayLocationsAsync; only the method chosen sets
    /// the breadth of the result.
    /// </summary>
    Task<ErrorOr<IEnumerable<ReplenPutawaySuggestedLocation>>> GetAllSuggestedPutawayLocationsAsync(GetSuggestedPutawayLocations data);
    Task<ErrorOr<IEnumerable<ReplenPutawaySuggestedLocation>>> GetEmptyPutawayLocationsAsync(GetEmptyPutawayLocations data);
    Task<ErrorOr<ReplenPutawayLocation>> GetPutawayLocationAsync(GetPutawayLocation data);
    Task<ErrorOr<IEnumerable<ReplenLocation>>> GetReplenLocationsAsync(GetReplenLocations data);
    Task<ErrorOr<IEnumerable<ReplenLocationItem>>> GetReplenInventoryAsync(GetReplenInventory data);
    /// <summary>
    /// Starts the pick-side scan of a location and returns that location's state before any
    /// inventory moves.
    /// </summary>
    Task<ErrorOr<ReplenPickLocation>> InitPickLocationScanAsync(InitPickLocationScanData data);
    Task<ErrorOr<IEnumerable<ReplenLocationOverrideInventory>>> GetLocationOverrideInventoryAsync(GetLocationOverrideInventoryData data);
    
    /// <summary>
    /// Commits replenishment tasks with partial success handling.
    /// Valid tasks are processed even if some tasks fail validation.
    /// </summary>
    Task<ErrorOr<List<CommitReplenTaskResult>>> CommitTasksAsync(CommitReplenTasksData data, Action<InventoryReplenishmentPickComplete> pickCompleteHostTrigger);
    /// <summary>
    /// Returns a bool inside ErrorOr, so a lot that does not verify and a failed lookup are
    /// different outcomes.
    /// </summary>
    Task<ErrorOr<bool>> LotVerifyScanAsync(string lotNumber);
    /// <summary>
    /// Unlike CommitTasksAsync, this returns a single Success, so callers get no per-task
    /// breakdown.
    /// </summary>
    Task<ErrorOr<Success>> CompletePutAsync(CompletePutData data, Action<InventoryReplenishmentPutComplete> putCompleteHostTrigger);
}
