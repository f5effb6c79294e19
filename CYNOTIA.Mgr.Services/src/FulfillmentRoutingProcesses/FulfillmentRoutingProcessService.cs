/*
 * Manages fulfillment routing processes stored through an EF Core context: reading one with its
 * related records, creating, updating and deleting. Create and update both run the shared
 * ValidateAsync first and stop at its first error, then map the request model onto the entity and
 * its facility priority rows. Each operation reports outcomes through ErrorOr values instead of
 * throwing. Database save failures are logged and turned into Failure errors. Delete refuses while
 * order processes or routing plans still point at the process.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Services.FulfillmentRoutingProcesses.Models;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingProcesses;

public class FulfillmentRoutingProcessService : IFulfillmentRoutingProcessService
{
    private ManagerContext managerContext;
    private ILogger<FulfillmentRoutingProcessService> logger;

    public FulfillmentRoutingProcessService(ManagerContext db, ILogger<FulfillmentRoutingProcessService> logger)
    {
        managerContext = db;
        this.logger = logger;
    }

    /// <summary>
    /// Loads one process read-only with its strategy, short rerouting process, consolidation
    /// facility and each facility priority's facility. A missing id yields NotFound rather than
    /// null.
    /// </summary>
    public async Task<ErrorOr<FulfillmentRoutingProcess>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // AsSplitQuery sends the includes as separate SQL queries, so the FacilityPriorities
        // collection does not multiply the rows of the other joins.
        var process = await managerContext.FulfillmentRoutingProcesses
            .AsNoTracking()
            .Include(p => p.FacilitySelectionStrategy)
            .Include(p => p.ShortReroutingProcess)
            .Include(p => p.ConsolidationFacility)
            .Include(p => p.FacilityPriorities)
            .ThenInclude(fp => fp.Facility)
            .AsSplitQuery()
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken)
            .ConfigureAwait(false);

        if (process is null)
        {
            return FulfillmentRoutingProcessErrors.NotFound;
        }

        return process;
    }

    /// <summary>
    /// Returns the new process id. A blank updatedBy is rejected before any database query runs.
    /// </summary>
    public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateFulfillmentRoutingProcess data, string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return FulfillmentRoutingProcessErrors.UpdatedByRequired;
        }

        // Passing null as the id means the duplicate-name check compares against every existing
        // process.
        var validationResult = await ValidateAsync(data, null, cancellationToken).ConfigureAwait(false);
        if (validationResult.IsError)
        {
            return validationResult.Errors;
        }

        // One timestamp is shared, so the process and all its priority rows get identical created
        // and updated times.
        var now = DateTime.UtcNow;
        var process = new FulfillmentRoutingProcess
        {
            Name = data.Name,
            Description = data.Description,
            RoutingMode = data.RoutingMode,
            AllowOrderSplitting = data.AllowOrderSplitting,
            AllowLineSplitting = data.AllowLineSplitting,
            MinimumFacilityFillRate = data.MinimumFacilityFillRate,
            PreferCompleteFulfillment = data.PreferCompleteFulfillment,
            AutoRerouteOnShort = data.AutoRerouteOnShort,
            ConsolidationFacilityId = data.ConsolidationFacilityId,
            ShortReroutingProcessId = data.ShortReroutingProcessId,
            FacilitySelectionStrategyId = data.FacilitySelectionStrategyId,
            UpdatedBy = updatedBy,
            CreatedDateTime = now,
            UpdatedDateTime = now
        };

        // Priorities are attached through the navigation collection, so their process foreign key
        // is not set by hand here.
        foreach (var facilityPriority in data.FacilityPriorities)
        {
            process.FacilityPriorities.Add(new FulfillmentRoutingFacilityPriority
            {
                FacilityId = facilityPriority.FacilityId,
                Priority = facilityPriority.Priority,
                Role = facilityPriority.Role,
                UpdatedBy = updatedBy,
                CreatedDateTime = now,
                UpdatedDateTime = now
            });
        }

        managerContext.FulfillmentRoutingProcesses.Add(process);

        try
        {
            await managerContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (DbUpdateException ex)
        {
            logger.LogError(ex, "Database error creating fulfillment routing process {Name}", data.Name);
            return Error.Failure(
                code: "FulfillmentRoutingProcess.SaveFailed",
                description: "An error occurred while creating the fulfillment routing process.");
        }

        // The id is read only after the save succeeds, so the caller gets the key of the stored
        // row.
        return process.Id;
    }

    /// <summary>
    /// The id comes from data.Id rather than a separate argument, and a null or empty id is
    /// rejected as IdRequired. Validation runs before the process is loaded. A request with both an
    /// unknown id and a blank name therefore returns NameRequired rather than NotFound.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateFulfillmentRoutingProcess data, string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return FulfillmentRoutingProcessErrors.UpdatedByRequired;
        }

        if (data.Id is null || data.Id == Guid.Empty)
        {
            return FulfillmentRoutingProcessErrors.IdRequired;
        }

        var id = data.Id.GetValueOrDefault();

        // Passing the id lets the duplicate-name check skip this process itself, so saving a
        // process under its current name passes.
        var validationResult = await ValidateAsync(data, id, cancellationToken).ConfigureAwait(false);
        if (validationResult.IsError)
        {
            return validationResult.Errors;
        }

        // The process is loaded with tracking and with its priorities, so the property changes
        // below and the removal of the old priority rows are saved in one SaveChangesAsync call.
        var process = await managerContext.FulfillmentRoutingProcesses
            .Include(p => p.FacilityPriorities)
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken)
            .ConfigureAwait(false);
        if (process is null)
        {
            return FulfillmentRoutingProcessErrors.NotFound;
        }

        var now = DateTime.UtcNow;
        process.Name = data.Name;
        process.Description = data.Description;
        process.RoutingMode = data.RoutingMode;
        process.AllowOrderSplitting = data.AllowOrderSplitting;
        process.AllowLineSplitting = data.AllowLineSplitting;
        process.MinimumFacilityFillRate = data.MinimumFacilityFillRate;
        process.PreferCompleteFulfillment = data.PreferCompleteFulfillment;
        process.AutoRerouteOnShort = data.AutoRerouteOnShort;
        process.ConsolidationFacilityId = data.ConsolidationFacilityId;
        process.ShortReroutingProcessId = data.ShortReroutingProcessId;
        process.FacilitySelectionStrategyId = data.FacilitySelectionStrategyId;
        process.UpdatedBy = updatedBy;
        process.UpdatedDateTime = now;

        // Full replace semantics for the facility priorities list.
        managerContext.FulfillmentRoutingFacilityPriorities.RemoveRange(process.FacilityPriorities);
        process.FacilityPriorities.Clear();

        // Each incoming priority becomes a new row with CreatedDateTime set to now, even when an
        // identical facility entry already existed. The foreign key is set explicitly because the
        // rows are added through the DbSet rather than the collection.
        foreach (var facilityPriority in data.FacilityPriorities)
        {
            managerContext.FulfillmentRoutingFacilityPriorities.Add(new FulfillmentRoutingFacilityPriority
            {
                FacilityId = facilityPriority.FacilityId,
                Priority = facilityPriority.Priority,
                Role = facilityPriority.Role,
                FulfillmentRoutingProcessId = id,
                UpdatedBy = updatedBy,
                CreatedDateTime = now,
                UpdatedDateTime = now
            });
        }

        try
        {
            await managerContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (DbUpdateConcurrencyException)
        {
            // This catch has to stay before the DbUpdateException one. The concurrency exception
            // derives from it and would otherwise be logged and reported as SaveFailed.
            return Error.Conflict(
                code: "FulfillmentRoutingProcess.ConcurrencyConflict",
                description: "The fulfillment routing process was modified by another request. Please retry.");
        }
        catch (DbUpdateException ex)
        {
            logger.LogError(ex, "Database error updating fulfillment routing process {ProcessId}", id);
            return Error.Failure(
                code: "FulfillmentRoutingProcess.SaveFailed",
                description: "An error occurred while updating the fulfillment routing process.");
        }

        return Result.Success;
    }

    /// <summary>
    /// Checks run in order: empty id, existence, use by order processes, then use by routing plans.
    /// The first that fails is returned and nothing is removed.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        if (id == Guid.Empty)
        {
            return FulfillmentRoutingProcessErrors.IdRequired;
        }

        // The AnyAsync existence test lets NotFound be reported before the two usage queries run.
        var exists = await managerContext.FulfillmentRoutingProcesses
            .AsNoTracking()
            .AnyAsync(p => p.Id == id, cancellationToken)
            .ConfigureAwait(false);

        if (!exists)
        {
            return FulfillmentRoutingProcessErrors.NotFound;
        }

        var usedByOrderProcess = await managerContext.OrderProcesses
            .AsNoTracking()
            .AnyAsync(o => o.RoutingProcessId == id, cancellationToken)
            .ConfigureAwait(false);
        if (usedByOrderProcess)
        {
            return FulfillmentRoutingProcessErrors.InUseByOrderProcesses;
        }

        // Any routing plan referencing the process blocks deletion, matching the
        // InUseByRoutingPlans message about historical plans.
        var usedByPlan = await managerContext.FulfillmentRoutingPlans
            .AsNoTracking()
            .AnyAsync(p => p.FulfillmentRoutingProcessId == id, cancellationToken)
            .ConfigureAwait(false);
        if (usedByPlan)
        {
            return FulfillmentRoutingProcessErrors.InUseByRoutingPlans;
        }

        // Reload with tracking for the actual delete.
        var process = await managerContext.FulfillmentRoutingProcesses
            .Include(p => p.FacilityPriorities)
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken)
            .ConfigureAwait(false);
        // The row can vanish between the checks above and this reload, so NotFound is checked
        // again.
        if (process is null)
        {
            return FulfillmentRoutingProcessErrors.NotFound;
        }

        managerContext.FulfillmentRoutingProcesses.Remove(process);

        try
        {
            await managerContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (DbUpdateException ex)
        {
            logger.LogError(ex, "Database error deleting fulfillment routing process {ProcessId}", id);
            return Error.Failure(
                code: "FulfillmentRoutingProcess.DeleteFailed",
                description: "An error occurred while deleting the fulfillment routing process.");
        }

        return Result.Success;
    }

    /// <summary>
    /// Returns the first failing rule in a fixed order: name, duplicate name, fill rate, selection
    /// strategy, short rerouting process, consolidation facility, duplicate priority facilities,
    /// then unknown priority facilities. The id is null on create and the process's own id on
    /// update.
    /// </summary>
    private async Task<ErrorOr<Success>> ValidateAsync(AddOrUpdateFulfillmentRoutingProcess data, Guid? id,
        CancellationToken cancellationToken)
    {
        // A whitespace-only name fails here, but a name that passes is used and stored exactly as
        // sent.
        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return FulfillmentRoutingProcessErrors.NameRequired;
        }

        var duplicateName = await managerContext.FulfillmentRoutingProcesses
            .AsNoTracking()
            .AnyAsync(p => p.Name == data.Name && (id == null || p.Id != id), cancellationToken)
            .ConfigureAwait(false);
        if (duplicateName)
        {
            return FulfillmentRoutingProcessErrors.DuplicateName(data.Name);
        }

        // Bounds are inclusive: 0 and 1.0 pass, while 1.01 or -0.5 return InvalidFillRate.
        if (data.MinimumFacilityFillRate is < 0m or > 1m)
        {
            return FulfillmentRoutingProcessErrors.InvalidFillRate;
        }

        // FacilitySelectionStrategyId is not nullable, so this lookup runs on every call.
        var strategyExists = await managerContext.FulfillmentRoutingFacilitySelectionStrategies
            .AsNoTracking()
            .AnyAsync(s => s.Id == data.FacilitySelectionStrategyId, cancellationToken)
            .ConfigureAwait(false);
        if (!strategyExists)
        {
            return FulfillmentRoutingProcessErrors.FacilitySelectionStrategyNotFound;
        }

        // The two optional references are checked only when supplied. A null value leaves the
        // reference unset without a query.
        if (data.ShortReroutingProcessId is not null)
        {
            var shortReroutingId = data.ShortReroutingProcessId.GetValueOrDefault();
            var shortReroutingExists = await managerContext.FulfillmentShortReroutingProcesses
                .AsNoTracking()
                .AnyAsync(s => s.Id == shortReroutingId, cancellationToken)
                .ConfigureAwait(false);
            if (!shortReroutingExists)
            {
                return FulfillmentRoutingProcessErrors.ShortReroutingProcessNotFound;
            }
        }

        if (data.ConsolidationFacilityId is not null)
        {
            var consolidationFacilityId = data.ConsolidationFacilityId.GetValueOrDefault();
            var facilityExists = await managerContext.Facilities
                .AsNoTracking()
                .AnyAsync(f => f.Id == consolidationFacilityId, cancellationToken)
                .ConfigureAwait(false);
            if (!facilityExists)
            {
                return FulfillmentRoutingProcessErrors.ConsolidationFacilityNotFound;
            }
        }

        // Duplicates are found by comparing counts: facility ids X, Y, X give 2 distinct against 3
        // entries, so DuplicateFacilityPriority is returned. Only facility ids are checked, so
        // priority numbers may repeat.
        var distinctFacilityIds = data.FacilityPriorities
            .Select(p => p.FacilityId)
            .Distinct()
            .ToArray();
        if (distinctFacilityIds.Length != data.FacilityPriorities.Count)
        {
            return FulfillmentRoutingProcessErrors.DuplicateFacilityPriority;
        }

        // An empty list skips the query. Otherwise the count of matching facilities must equal the
        // number of distinct ids: X and Y sent with only X stored gives 1 against 2 and returns
        // FacilityPrioritiesNotFound.
        if (distinctFacilityIds.Length > 0)
        {
            var knownFacilityCount = await managerContext.Facilities
                .AsNoTracking()
                .CountAsync(f => distinctFacilityIds.Contains(f.Id), cancellationToken)
                .ConfigureAwait(false);
            if (knownFacilityCount != distinctFacilityIds.Length)
            {
                return FulfillmentRoutingProcessErrors.FacilityPrioritiesNotFound;
            }
        }

        return Result.Success;
    }
}
