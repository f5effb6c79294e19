using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Update.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Update;

/// <summary>
/// Written because the shipped FulfillableConsolidationUpdateService.cs can't be compiled (README, "Left out
/// of the build"). As there: the set of pick tickets attached to the consolidation is replaced by exactly the
/// requested set, detaching any not listed and attaching the new ones, in one transaction after all
/// lookups. Here also: sequence, notes, facility and packing process are set from the request.
/// </summary>
public class FulfillableConsolidationUpdateService : FulfillableConsolidationServiceBase, IFulfillableConsolidationUpdateService
{
    private readonly ILogger<FulfillableConsolidationUpdateService> _logger;

    public FulfillableConsolidationUpdateService(ManagerContext db, IPublisher publisher, ILogger<FulfillableConsolidationUpdateService> logger)
        : base(db, publisher)
    {
        _logger = logger;
    }

    public Task<ErrorOr<Success>> UpdateAsync(Guid consolidationId, UpdateFulfillableConsolidationWithIds data, UpdateFulfillableConsolidationConfig config, string updatedBy, CancellationToken cancellationToken = default) =>
        ProcessUpdateAsync(consolidationId, data, new(data.FacilityId), new(data.PackingProcessId), Task.FromResult<ErrorOr<IReadOnlyList<Guid>>>(data.PickTicketIds.Distinct().ToList()), updatedBy, cancellationToken);

    public Task<ErrorOr<Success>> UpdateAsync(Guid consolidationId, UpdateFulfillableConsolidationWithNames data, UpdateFulfillableConsolidationConfig config, string updatedBy, CancellationToken cancellationToken = default) =>
        ProcessUpdateAsync(consolidationId, data, new(data.Facility ?? string.Empty), new(data.PackingProcess ?? string.Empty), ResolvePickTicketIdsByNumberAsync(data.PickTicketNumbers, cancellationToken), updatedBy, cancellationToken);

    private async Task<ErrorOr<Success>> ProcessUpdateAsync(Guid consolidationId, UpdateFulfillableConsolidationBase data,
        NameOrIdData<Guid> facilityData, NameOrIdData<Guid> packingProcessData, Task<ErrorOr<IReadOnlyList<Guid>>> pickTicketIdsTask,
        string updatedBy, CancellationToken cancellationToken)
    {
        var pickTicketIds = await pickTicketIdsTask.ConfigureAwait(false);
        if (pickTicketIds.IsError) return pickTicketIds.Errors;

        var consolidation = await _db.FulfillableConsolidations
            .FirstOrDefaultAsync(c => c.Id == consolidationId, cancellationToken).ConfigureAwait(false);
        if (consolidation is null) return FulfillableConsolidationErrors.NotFound;

        var facility = await ResolveFacilityAsync(facilityData, cancellationToken).ConfigureAwait(false);
        if (facility.IsError) return facility.Errors;
        var packingProcess = await ResolvePackingProcessAsync(packingProcessData, cancellationToken).ConfigureAwait(false);
        if (packingProcess.IsError) return packingProcess.Errors;

        var requested = pickTicketIds.Value;
        var tickets = await _db.PickTickets.AsNoTracking()
            .Where(pt => requested.Contains(pt.Id) || pt.PickTicketConsolidationId == consolidationId)
            .Select(pt => new { pt.Id, pt.OrderId, pt.PickTicketConsolidationId })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        // Every requested ticket must exist, belong to the consolidation's order and not sit on another one.
        foreach (var id in requested)
        {
            var pt = tickets.FirstOrDefault(t => t.Id == id);
            if (pt is null) return FulfillableConsolidationErrors.PickTicketNotFound;
            if (pt.OrderId != consolidation.OrderId)
                return FulfillableConsolidationErrors.PickTicketOrderMismatch(pt.Id, pt.OrderId, consolidation.OrderId);
            if (pt.PickTicketConsolidationId is { } other && other != consolidationId)
                return FulfillableConsolidationErrors.PickTicketAlreadyAttached(pt.Id, other);
        }

        var toAdd = requested.Where(id => tickets.Single(t => t.Id == id).PickTicketConsolidationId != consolidationId).ToList();
        var toRemove = tickets.Where(t => t.PickTicketConsolidationId == consolidationId && !requested.Contains(t.Id)).Select(t => t.Id).ToList();
        var now = DateTime.UtcNow;

        await using var transaction = await _db.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (toRemove.Count > 0)
                await _db.PickTickets.Where(pt => toRemove.Contains(pt.Id))
                    .ExecuteUpdateAsync(x => x
                        .SetProperty(pt => pt.PickTicketConsolidationId, (Guid?)null)
                        .SetProperty(pt => pt.UpdatedBy, updatedBy)
                        .SetProperty(pt => pt.UpdatedDateTime, now), cancellationToken).ConfigureAwait(false);

            if (toAdd.Count > 0)
                await _db.PickTickets.Where(pt => toAdd.Contains(pt.Id))
                    .ExecuteUpdateAsync(x => x
                        .SetProperty(pt => pt.PickTicketConsolidationId, (Guid?)consolidationId)
                        .SetProperty(pt => pt.UpdatedBy, updatedBy)
                        .SetProperty(pt => pt.UpdatedDateTime, now), cancellationToken).ConfigureAwait(false);

            consolidation.Sequence = data.Sequence;
            consolidation.Notes = data.Notes;
            consolidation.FacilityId = facility.Value?.Id;
            consolidation.PackingProcessId = packingProcess.Value?.Id;
            consolidation.UpdatedBy = updatedBy;
            consolidation.UpdatedDateTime = now;
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while updating fulfillable consolidation database transaction.");
            await transaction.RollbackAsync(CancellationToken.None).ConfigureAwait(false);
            return Error.Unexpected("FulfillableConsolidation.UpdateFailed", "An internal error occurred while updating the fulfillable consolidation.");
        }

        return Result.Success;
    }
}
