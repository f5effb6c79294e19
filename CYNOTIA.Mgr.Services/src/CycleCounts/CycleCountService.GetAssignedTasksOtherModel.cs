/*
 * Returns the cycle count tasks assigned to a user. It loads app settings and the user, uses the
 * cross-database flag to pick which helper supplies the tasks, then passes that query and the
 * user's group settings to the four-argument GetAssignedTasks overload. A failed load is logged
 * and its errors are returned instead of a list.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.CycleCounts.Models;

namespace CYNOTIA.Mgr.Services.CycleCounts;

public partial class CycleCountService : ICycleCountService
{
    public async Task<ErrorOr<IEnumerable<AssignedCycleCountTask>>> GetAssignedTasks(int userId)
    {
        var appSettings = await this.appSettingsService.GetAppSettings()
            .ConfigureAwait(false);
        var user = await this.userService.GetUser(userId)
            .ConfigureAwait(false);
        var userGroupAppSetting = user.UserGroup?.UserGroupAppSetting;
        // Uses default settings when the user has no group or the group has none, so the overload
        // always gets settings, while the app setting may still be null.
        var userGroupCycleCountSettings = user.UserGroup?.CycleCountSettings ?? new UserGroupCycleCountSettings();
        IQueryable<CycleCountTask> cycleCountTasks;

        // Both branches query by the warehouse database name; only the helper differs.
        if (appSettings.OrderTablesAcrossDbs)
        {
            var crossDbCycleCountTasks = await this.cynotiaDomHelper.GetCycleCountTasksBySecondaryDb(user.Whse.Dbname)
                .ConfigureAwait(false);

            if (crossDbCycleCountTasks.IsError)
            {
                this.logger.LogActionError(crossDbCycleCountTasks.Errors);

                return crossDbCycleCountTasks.Errors;
            }

            cycleCountTasks = crossDbCycleCountTasks.Value;
        }
        else
        {
            var singleDbCycleCountTasks = await this.cynotiaWmsDomHelper.GetCycleCountTasks(user.Whse.Dbname)
                .ConfigureAwait(false);

            if (singleDbCycleCountTasks.IsError)
            {
                this.logger.LogActionError(singleDbCycleCountTasks.Errors);

                return singleDbCycleCountTasks.Errors;
            }

            cycleCountTasks = singleDbCycleCountTasks.Value;
        }

        // The tasks are passed here as a query, without any filtering applied in this method.
        var assignedTasks = await this.GetAssignedTasks(cycleCountTasks, user, userGroupAppSetting, userGroupCycleCountSettings)
            .ConfigureAwait(false);

        return assignedTasks;
    }
}
