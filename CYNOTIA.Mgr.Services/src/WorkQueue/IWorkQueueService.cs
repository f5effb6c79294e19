/*
 * Declares a work queue grid read plus bulk actions on tasks selected by int ids. Each bulk action
 * returns an int inside ErrorOr.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.WorkQueue.Models;

namespace CYNOTIA.Mgr.Services.WorkQueue;

public interface IWorkQueueService
{
    Task<IEnumerable<WorkQueueGridItem>> GetWorkTaskGridDataAsync();
    Task<ErrorOr<int>> HoldTasksAsync(IEnumerable<int> taskIds, string updatedBy);
    Task<ErrorOr<int>> ReleaseTasksAsync(IEnumerable<int> taskIds, string updatedBy);
    Task<ErrorOr<int>> SetPriorityAsync(IEnumerable<int> taskIds, int priority, string updatedBy);
    Task<ErrorOr<int>> SetGroupAsync(IEnumerable<int> taskIds, string group, string updatedBy);
    /// <summary>
    /// ClearGroupAsync takes no group value, unlike SetGroupAsync.
    /// </summary>
    Task<ErrorOr<int>> ClearGroupAsync(IEnumerable<int> taskIds, string updatedBy);
    Task<ErrorOr<int>> AssignDeviceAsync(IEnumerable<int> taskIds, int deviceId, string updatedBy);
    /// <summary>
    /// ClearDeviceAsync takes no device id, unlike AssignDeviceAsync.
    /// </summary>
    Task<ErrorOr<int>> ClearDeviceAsync(IEnumerable<int> taskIds, string updatedBy);
    /// <summary>
    /// Unlike the other bulk actions, DeleteAsync takes no updatedBy.
    /// </summary>
    Task<ErrorOr<int>> DeleteAsync(IEnumerable<int> taskIds);
}
