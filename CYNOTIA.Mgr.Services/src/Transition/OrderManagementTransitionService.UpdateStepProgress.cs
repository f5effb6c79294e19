/*
 * Records progress on one transition step for the current attempt and saves it. A blank user or a
 * missing attempt returns an error before anything changes. Otherwise the attempt leaves
 * NotStarted, its step only moves forward, the step's time is stamped, and the audit fields are
 * set before one save.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Transition.Models;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Services;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    public async Task<ErrorOr<Success>> UpdateStepProgressAsync(
        TransitionStep step,
        string updatedBy,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return TransitionErrors.UserRequired;
        }

        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null)
        {
            return TransitionErrors.NoCurrentAttempt;
        }

        if (attempt.Status == TransitionStatus.NotStarted)
        {
            attempt.Status = TransitionStatus.InProgress;
        }

        // Enum order decides this, so reporting an earlier step again leaves CurrentStep
        // unchanged.
        if (step > attempt.CurrentStep)
        {
            attempt.CurrentStep = step;
        }

        var now = DateTime.UtcNow;
        switch (step)
        {
            case TransitionStep.FlipCycleCounts:
                // With ??=, a repeated call keeps the first completion time.
                attempt.CycleCountsFlippedUtc ??= now;
                break;
            case TransitionStep.MapAreas:
                attempt.AreasMappedUtc ??= now;
                break;
            case TransitionStep.FixUserAssignments:
                attempt.UserAssignmentsFixedUtc ??= now;
                break;
            case TransitionStep.SyncOrphans:
                // Plain assignment, so each call refreshes this time to the latest sync.
                attempt.OrphansSyncedUtc = now;
                break;
            case TransitionStep.GoLive:
                attempt.GoLiveUtc ??= now;
                break;
        }

        attempt.UpdatedBy = updatedBy;
        attempt.UpdatedDateTime = now;
        // EF Core writes every tracked change in the context here, not only this attempt.
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return Result.Success;
    }
}
