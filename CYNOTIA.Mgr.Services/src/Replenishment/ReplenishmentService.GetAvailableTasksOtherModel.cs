namespace CYNOTIA.Mgr.Services.Replenishment;

/// <summary>
/// Service for handling replenishment tasks operations in the warehouse management system.
/// </summary>
public partial class ReplenishmentService : IReplenishmentService
{
    /// <summary>
    /// Gets available replenishment tasks for a user based on warehouse type, skills, and task priority.
    /// </summary>
    /// <param name="userId">The user ID requesting the tasks.</param>
    /// <returns>Available replenishment tasks or error.</returns>
    public async Task<ErrorOr<IEnumerable<AvailableReplenTask>>> GetAvailableTasksAsync(int userId)
    {
        var appSetting = await _uow.AppSettingRepository.GetByName(AppSettingNames.InternalReplenTaskPriority).ConfigureAwait(false);
        var unResultsReplenTasksHigh = await _uow.UserSkillListRepository.GetSkillGroupsByUserIdAsync(userId).ConfigureAwait(false);
        // A user with no warehouse type falls back to id 0, so the query below matches only tasks
        // whose WhId is 0.
        var warehouseTypeId = (await _uow.UserRepository.GetWarehouseTypeIdAsync(userId).ConfigureAwait(false))?.Id ?? 0;

        // Only unassigned tasks (no AssignedUserSkillListId) in the user's warehouse are
        // candidates.
        var replenByWarehouseType = _uow.ReplenishmentTaskRepository
            .GetQueryable(replenTask => replenTask!.WhId == warehouseTypeId && replenTask.AssignedUserSkillListId == null);

        IEnumerable<int> ids = unResultsReplenTasksHigh!.Select(item => item.Id);

        var (replenTask, data) = await GetReplenTaskDataAsync(appSetting, replenByWarehouseType, ids);

        // The aggregated need figures are loaded only when at least one returned task has the
        // replenishment-task job type; otherwise the data from GetReplenTaskDataAsync is passed
        // through unchanged.
        if (replenTask!.Select(x => x.JobTypeId!.Value).Contains((int)JobTypeEnum.ReplenishmentTask))
        {
            data = await _uow.ReplenishmentTaskRepository
                .AggregateReplenNeedDataAsync(replenTask!.Select(rt => rt.Id).ToArray(), CancellationToken.None).ConfigureAwait(false);
        }

        var availableTasks = replenTask!
            .Select(x => CommonAvailableTasks.MapEntityToAvailableTask<ReplenishmentTask, AvailableReplenTask>(x, _mapper!, _task!, data))
            .ToList();
        // An empty result is returned as an empty list, not as an error.
        return availableTasks.Count > 0 ? availableTasks : [];
    }
}
