using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Amr.Models;

namespace CYNOTIA.Mgr.Services.Amr
{
    /// <summary>
    /// Robot, task, task block and waypoint maintenance. Tasks are addressed by external id, while
    /// robots and waypoints use int ids.
    /// </summary>
    public interface IAmrService
    {
        /// <summary>
        /// Gets the name of the SelfPosition waypoint for the current environment.
        /// </summary>
        /// <returns>
        /// The SelfPosition waypoint name.
        /// </returns>
        string GetSelfPositionWaypointName();

        /// <summary>
        /// Gets the SelfPosition waypoint for the current environment.
        /// </summary>
        /// <returns>An <see cref="AmrWaypoint"/> that represents the SelfPosition waypoint.</returns>
        Task<AmrWaypoint> GetSelfPositionWaypointAsync();

        Task<ErrorOr<int>> CreateAsync(AddOrUpdateAmr data);
        Task<ErrorOr<int>> CreateAmrTaskAsync(AddOrUpdateAmrTask data);
        Task<ErrorOr<int>> CreateAmrTaskBlockAsync(AddOrUpdateAmrTaskBlock data);
        Task<ErrorOr<int>> CreateAmrWaypointAsync(AddOrUpdateAmrWaypoint data);
        Task<ErrorOr<Success>> UpdateAmrTaskAsync(AddOrUpdateAmrTask data);
        Task<ErrorOr<Success>> UpdateAmrTaskBlockAsync(AddOrUpdateAmrTaskBlock data);
        Task<ErrorOr<Success>> UpdateAmrWaypointAsync(AddOrUpdateAmrWaypoint data);
        Task<ErrorOr<Success>> DeleteAsync(int id);
        /// <summary>
        /// Tasks are removed by their external id, unlike robots and waypoints, which use int keys.
        /// </summary>
        Task<ErrorOr<Success>> DeleteTaskAsync(string externalId);
        Task<ErrorOr<Success>> DeleteAmrWaypointAsync(int id);
        /// <summary>
        /// Overload that deletes a waypoint by name rather than by int id.
        /// </summary>
        Task<ErrorOr<Success>> DeleteAmrWaypointAsync(string name);

        Task<ErrorOr<AmrWaypoint>> GetNearstAmrWaypointFromLocationIdAsync(int locationId);
        /// <summary>
        /// Both the task and the robot are addressed by string: the task's external id and the
        /// robot's name.
        /// </summary>
        Task<ErrorOr<Success>> AssignTaskToAmrAsync(string externalTaskId, string amrName);

    }
}
