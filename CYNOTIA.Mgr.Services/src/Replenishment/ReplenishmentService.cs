/*
 * Checks whether a user may act on replenishment locations under their user group's zone
 * restrictions, and builds proposed replenishment tasks for a site. Both permission checks follow
 * one pattern: pass when the group's restrict flag is not true or the user has no zones, otherwise
 * defer to AllLocationsInZonesAsync and return a pick or put zone error when it fails. The planner
 * loads item masters for the replen code and walks their ids in BufferSize chunks. For each chunk
 * it fetches source and destination location pairs and asks GetProposedTaskAsync for a task per
 * pair until the requested count is met.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Replenishment;
using CYNOTIA.Mgr.Services.Replenishment.CardAllocation;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment;

public partial class ReplenishmentService : IReplenishmentService
{
    /// <inheritdoc />
    public async Task<ErrorOr<Success>> CanUserProcessAssignedActionAsync(User? user, int[] locationIds)
    {
        // Comparing to true makes a null user, null group or cleared flag all count as
        // unrestricted.
        if (user?.UserGroup?.ReplenPickSettings.RestrictReplenPickByZone != true)
        {
            return Result.Success;
        }

        var userZoneIds = await this.flz.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);

        // A restricted user assigned to no zones is let through rather than blocked.
        if (!userZoneIds.Any())
        {
            return Result.Success;
        }

        return await this.AllLocationsInZonesAsync(locationIds, userZoneIds)
                   .ConfigureAwait(false)
            ? Result.Success
            : ReplenishmentErrors.PickRestrictedZone;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> CanUserProcessAssignedActionPutAsync(User? user, int[] locationIds)
    {
        if (user?.UserGroup?.ReplenPutSettings.RestrictReplenPutByZone != true)
        {
            return Result.Success;
        }

        var userZoneIds = await this.flz.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);

        if (!userZoneIds.Any())
        {
            return Result.Success;
        }

        return await this.AllLocationsInZonesAsync(locationIds, userZoneIds)
                   .ConfigureAwait(false)
            ? Result.Success
            : ReplenishmentErrors.PutRestrictedZone;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<IEnumerable<ProposedReplenTask>>> GetPlannerTasksAsync(
        GetPlannerTaskOptions data)
    {
        var tasks = new List<ProposedReplenTask>();

        // get eligible item sites
        var itemMasters = await this.fdw.ItemMasterRepo.GetByDemandReplenTypeAsync(
            data.SiteId, data.ReplenCode).ConfigureAwait(false);

        // A null NumTasksToReturn means no limit: comparisons with null are false and the
        // decrement keeps it null, so the loop never exits early.
        var remainingLimit = (int?)data.NumTasksToReturn;

        // process each item-location
        foreach (var chunk in itemMasters.Select(i => i.Id).Chunk(AppConstants.BufferSize))
        {
            // Checked before each query, so a limit of zero or less returns an empty list without
            // touching the inventory repositories.
            if (remainingLimit <= 0)
            {
                return tasks;
            }

            // Card with a limit fetches at most the remaining count and pairs each source with the
            // request's destination. For example, a limit of 3 with 2 tasks found so far asks for
            // 1. Other codes use the general lookup, which already returns pairs.
            var sourceLocations = data.ReplenCode switch
            {
                ReplenishmentCode.Card when remainingLimit is not null => (
                        await this.fdw.InventoryRepo.GetCardSourceLocationsAsync(
                                chunk, data.SourceLocationsInScope?.ToList(), take: (int)remainingLimit)
                            .ConfigureAwait(false))
                    .Select(sl => new int?[] { sl, data.DestLocationId })
                    .ToArray(),
                _ => (await this.fdw.InventoryManagementRepo.GetSourceLocationsAsync(
                        chunk, data.ReplenCode, data.SourceLocationsInScope?.ToList())
                    .ConfigureAwait(false)).ToArray(),
            };

            foreach (var sourceLocation in sourceLocations)
            {
                var proposedTask = await this.GetProposedTaskAsync(
                    data, sourceLocation[0], sourceLocation[1]).ConfigureAwait(false);

                // Pairs that yield no task do not count against the limit.
                if (proposedTask != null)
                {
                    tasks.Add(proposedTask);

                    remainingLimit--;
                    if (remainingLimit <= 0)
                    {
                        return tasks;
                    }
                }
            }
        }

        // no task fulfills the request
        return tasks;
    }
}
