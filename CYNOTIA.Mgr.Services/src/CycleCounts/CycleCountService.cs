/*
 * Applies a batch of performed cycle counts to inventory and collects those that can no longer be
 * applied. Each count row is loaded with its location, item, lot, user and linked counts, and its
 * count chain is resolved. Its recorded starting quantity is then compared with live inventory: a
 * mismatch becomes a conflict, while a match is adjusted to the counted quantity and finalized.
 * Any error from chain resolution, adjustment or finalization returns at once, so the remaining
 * counts are not processed.
 */
using ErrorOr;
using LinqKit;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.CycleCounts.Models;
using Dapper;
using System.Data.SqlTypes;

namespace CYNOTIA.Mgr.Services.CycleCounts
{
    public partial class CycleCountService : ICycleCountService
    {
        public async Task<ErrorOr<CycleCountApplyResult>> ApplyCountsAsync(IEnumerable<int> ids, string updatedBy,
            Action<CycleCountComplete> legacyHostTrigger,
            Action<InventoryCycleCountComplete> newHostTrigger)
        {
            if (string.IsNullOrWhiteSpace(updatedBy))
                return Error.NotFound("General.NotFound", "Could not find user.");

            // An id list that matches no rows passes this check and is reported as not found
            // further down.
            if (!ids.Any())
                return Error.Validation("General.Validation", "At least one cycle count record must be provided.");

            var legacySettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            // Missing settings mean the non-tablet path is used.
            var isTablet = legacySettings != null && legacySettings.PerformOrderOperationsFrom == TabletAppType.CynotiaFulfillment;
            var ccc = new CycleCountApplyContext(isTablet, updatedBy, legacyHostTrigger, newHostTrigger);

            // Rows are read untracked, and the query is split because several collection includes
            // in one join would multiply the result rows.
            var counts = await _db.CycleCountsPerformed.AsNoTracking()
                .Include(ccp => ccp.Location)
                .ThenInclude(l => l.Area)
                .Include(ccp => ccp.Location)
                .ThenInclude(l => l.Zone)
                .Include(ccp => ccp.Location)
                .ThenInclude(l => l.Facility)
                .Include(ccp => ccp.ItemMaster)
                .ThenInclude(im => im.Client)
                .Include(ccp => ccp.Lot)
                .Include(ccp => ccp.User)
                .Include(ccp => ccp.ParentCount)
                .Include(ccp => ccp.RelatedCounts)
                .Include(ccp => ccp.OpenTasks)
                .Where(c => ids.Contains(c.Id))
                .AsSplitQuery()
                .ToListAsync()
                .ConfigureAwait(false);

            if (counts.Count == 0)
                return Error.NotFound("General.NotFound", "No counts found.");

            var conflicts = new List<CycleCountConflict>();

            foreach (var count in counts)
            {
                var chain = await ResolveCountChainAsync(count).ConfigureAwait(false);
                if (chain.IsError)
                    return chain.Errors;

                // ---- Resolve current quantity ----
                var currentQty = await _inventoryService
                    .GetInventoryQuantityAsync(count.LocationId, count.ItemMasterId, count.LotId);

                // Example: a count taken when 10 units were on hand, with 12 now on hand, is
                // recorded as a conflict and skipped, and the loop moves on to the next count.
                if (currentQty != count.OriginalQuantity)
                {
                    conflicts.Add(BuildConflict(count, currentQty));
                    continue;
                }

                // The adjustment goes from live quantity to counted quantity, attributed to the
                // counting user, or to an empty name when no user was loaded.
                var adjustResult = await AdjustToCountedQuantityAsync(count, currentQty, count.Quantity,
                    count.User?.UserName ?? string.Empty).ConfigureAwait(false);

                if (adjustResult.IsError)
                    return adjustResult.Errors;

                var finalizeResult = await FinalizeAppliedCountAsync(
                    count, chain.Value.ParentCount,
                    currentQty, count.Quantity, ccc).ConfigureAwait(false);

                if (finalizeResult.IsError)
                    return finalizeResult.Errors;
            }

            // Reaching here means every count was either applied or listed as a conflict.
            return new CycleCountApplyResult { Conflicts = conflicts };
        }
    }
}
