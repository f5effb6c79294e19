namespace CYNOTIA.Mgr.Services.Packing;

using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;
using CYNOTIA.Mgr.Services.Packing.Models;

public partial class PackingService
{
    /// <summary>
    ///     Creates one consolidation per picked, unconsolidated pick ticket of the batch when every pick ticket
    ///     holds a single item number and uses the bulk pick method.
    ///     Skipped entirely if pack one is disabled.
    /// </summary>
    private async Task<ErrorOr<bool>> CreatePackOneEligibleConsolidationsAsync(Guid batchId, bool packOneEnabled, List<Guid> pickTicketIds, List<Guid> consolidationIds, string updatedBy)
    {
        // Skip entirely if the extension feature flag is off
        if (!packOneEnabled)
        {
            return false;
        }

        // Reads every pick ticket of the batch, consolidated or not, because eligibility is judged
        // on the whole batch before any filtering.
        var eligibleData = await this._db.PickTickets
            .AsNoTracking()
            .Where(pt => pt.BatchId == batchId)
            .Select(pt => new
            {
                pt.Id,
                pt.PickTicketConsolidationId,
                PickMethod = pt.PickingProcess != null ? (PickMethod?)pt.PickingProcess.PickMethod : null,
                DistinctItemNumberCount = pt.PickTicketLines.Select(ptl => ptl.ItemMaster.ItemNumber).Distinct().Count(),
                HasPicks = pt.PickTicketLines.Any(ptl => ptl.Picks.Any())
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // No candidates — no consolidations needed
        if (eligibleData.Count == 0)
        {
            return false;
        }

        // Check all eligibility criteria in C#
        bool allMeetCriteria =
            eligibleData.All(pt =>
                pt.DistinctItemNumberCount == 1 &&
                pt.PickMethod.GetValueOrDefault() == PickMethod.Bulk
            );

        // One pick ticket with several item numbers or another pick method disables pack one for
        // the entire batch, including tickets that would qualify alone.
        if (!allMeetCriteria)
        {
            return false;
        }

        // Tickets already in a consolidation or with no picks yet pass the batch check but get no
        // new consolidation.
        List<Guid> eligiblePickTicketIds = eligibleData
            .Where(pt => pt.PickTicketConsolidationId == null && pt.HasPicks)
            .Select(pt => pt.Id)
            .ToList();

        // Create one consolidation per pick ticket (pack one at a time)
        foreach (Guid ptId in eligiblePickTicketIds)
        {
            ErrorOr<Guid> consolidationResult = await _fulfillableConsolidationCreateService.CreateAsync(
                new CreateFulfillableConsolidationWithIds { PickTicketIds = [ptId] },
                new CreateFulfillableConsolidationConfig(),
                updatedBy
            ).ConfigureAwait(false);

            if (consolidationResult.IsError)
            {
                // Consolidations created earlier in this loop stay in consolidationIds, and their
                // pick tickets stay removed from pickTicketIds.
                return consolidationResult.Errors;
            }
            consolidationIds.Add(consolidationResult.Value);
            // Mutates the caller's lists so the handled ticket is not consolidated again
            // downstream; returns true even when no ticket was eligible.
            pickTicketIds.Remove(ptId);
        }
        return true;
    }
}
