/*
 * Creates, reads, updates and deletes allocation process rows through the EF Core ManagerContext,
 * and returns validation, lookup and save failures as ErrorOr errors. Create and update share one
 * path: a blank check on updatedBy, then ValidateAsync for name and uniqueness, then Apply to copy
 * the request onto the entity, then SaveChangesAsync. Create picks the concrete subclass from the
 * requested type. Update loads the tracked row and refuses a change of type. Delete first checks
 * order processes and pick tickets for references, and loads zone preferences with the row.
 * Database errors on save are logged and returned as Failure errors.
 */
using ErrorOr;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AllocationProcesses.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace CYNOTIA.Mgr.Services.AllocationProcesses;

/// <summary>
/// CRUD for allocation process rows. The model holds no pipeline or wave rule header, so the
/// back-pointer id of the interface is the process row's own id here.
/// </summary>
public class AllocationProcessService : IAllocationProcessService
{
    /// <summary>
    /// Shared by every method. Tracked queries here feed SaveChangesAsync, and AsNoTracking queries
    /// only read.
    /// </summary>
    private readonly ManagerContext managerContext;
    private readonly ILogger<AllocationProcessService> logger;

    public AllocationProcessService(ManagerContext db, ILogger<AllocationProcessService> logger)
    {
        managerContext = db;
        this.logger = logger;
    }

    public async Task<ErrorOr<AllocationProcess>> GetAllocationProcessAsync(Guid id)
    {
        // AsNoTracking leaves the returned process and its zone preferences detached, so this
        // context does not save edits made to them.
        var process = await managerContext.AllocationProcesses
            .AsNoTracking()
            .Include(p => p.ZonePreferences)
            .FirstOrDefaultAsync(p => p.Id == id)
            .ConfigureAwait(false);

        if (process is null)
        {
            return NotFound;
        }

        return process;
    }

    public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateAllocationProcess data, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("AllocationProcess.UpdatedByRequired", "Updated by can't be blank.");
        }

        // Validation runs before the entity is built. The null id means any stored row with the
        // same name counts as a duplicate.
        var validation = await ValidateAsync(data, null).ConfigureAwait(false);
        if (validation.IsError)
        {
            return validation.Errors;
        }

        // Example: InventoryAuto yields an AllocationInventoryAutoProcess, whose seven scoring
        // factors Apply then fills. Any type value not listed gets an
        // AllocationPassthroughProcess.
        AllocationProcess process = data.Type switch
        {
            AllocationProcessType.InventoryAuto => new AllocationInventoryAutoProcess(),
            AllocationProcessType.InventoryManual => new AllocationInventoryManualProcess(),
            AllocationProcessType.Home => new AllocationHomeProcess(),
            _ => new AllocationPassthroughProcess()
        };

        var now = DateTime.UtcNow;
        // CreatedDateTime is set only here. Apply stamps UpdatedDateTime with the same now, so a
        // new row has both times equal.
        process.CreatedDateTime = now;
        Apply(process, data, updatedBy, now);

        managerContext.AllocationProcesses.Add(process);

        try
        {
            await managerContext.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (DbUpdateException ex)
        {
            logger.LogError(ex, "Database error creating allocation process {Name}", data.Name);
            return Error.Failure("AllocationProcess.SaveFailed", "An error occurred while creating the allocation process.");
        }

        // process.Id holds the key EF assigned when the row was added and saved.
        return process.Id;
    }

    /// <summary>
    /// The type of a saved process does not change: it is its discriminator.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateAllocationProcess data, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("AllocationProcess.UpdatedByRequired", "Updated by can't be blank.");
        }

        // Both null and Guid.Empty count as a missing id.
        if (data.Id is null || data.Id == Guid.Empty)
        {
            return Error.Validation("AllocationProcess.IdRequired", "Allocation process id can't be empty.");
        }

        var id = data.Id.GetValueOrDefault();
        // This runs before the row is loaded. So an unknown id whose name clashes with another
        // process gets the duplicate-name conflict rather than NotFound.
        var validation = await ValidateAsync(data, id).ConfigureAwait(false);
        if (validation.IsError)
        {
            return validation.Errors;
        }

        // Loaded with tracking so that SaveChangesAsync detects the changes Apply makes.
        var process = await managerContext.AllocationProcesses
            .FirstOrDefaultAsync(p => p.Id == id)
            .ConfigureAwait(false);
        if (process is null)
        {
            return NotFound;
        }

        // Compared before Apply, so a refused request leaves the tracked entity unchanged.
        if (process.Type != data.Type)
        {
            return Error.Validation("AllocationProcess.TypeChange", "The type of an allocation process can't be changed.");
        }

        Apply(process, data, updatedBy, DateTime.UtcNow);

        // DbUpdateConcurrencyException derives from DbUpdateException, so its catch must come
        // first to be reached. Concurrency conflicts are returned for retry without logging.
        try
        {
            await managerContext.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (DbUpdateConcurrencyException)
        {
            return Error.Conflict("AllocationProcess.ConcurrencyConflict", "The allocation process was modified by another request. Please retry.");
        }
        catch (DbUpdateException ex)
        {
            logger.LogError(ex, "Database error updating allocation process {ProcessId}", id);
            return Error.Failure("AllocationProcess.SaveFailed", "An error occurred while updating the allocation process.");
        }

        return Result.Success;
    }

    /// <summary>
    /// Refused while order processes or pick tickets point at the process (the model restricts
    /// those deletes); zone preferences go with it.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(Guid id)
    {
        // Include loads the zone preferences into the context, so EF removes them together with
        // the tracked process.
        var process = await managerContext.AllocationProcesses
            .Include(p => p.ZonePreferences)
            .FirstOrDefaultAsync(p => p.Id == id)
            .ConfigureAwait(false);
        if (process is null)
        {
            return NotFound;
        }

        // The || short-circuits, so pick tickets are queried only when no order process refers to
        // the id.
        var inUse = await managerContext.OrderProcesses.AnyAsync(o => o.AllocationProcessId == id).ConfigureAwait(false)
            || await managerContext.PickTickets.AnyAsync(p => p.AllocationProcessId == id).ConfigureAwait(false);
        if (inUse)
        {
            return Error.Conflict("AllocationProcess.InUse", "The allocation process is used by order processes or pick tickets.");
        }

        managerContext.AllocationProcesses.Remove(process);

        try
        {
            await managerContext.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (DbUpdateException ex)
        {
            logger.LogError(ex, "Database error deleting allocation process {ProcessId}", id);
            return Error.Failure("AllocationProcess.DeleteFailed", "An error occurred while deleting the allocation process.");
        }

        return Result.Success;
    }

    /// <summary>
    /// Builds a new Error each time it is read, and get, update and delete all use it.
    /// </summary>
    private static Error NotFound => Error.NotFound("AllocationProcess.NotFound", "Could not find an allocation process with that id.");

    private async Task<ErrorOr<Success>> ValidateAsync(AddOrUpdateAllocationProcess data, Guid? id)
    {
        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return Error.Validation("AllocationProcess.NameRequired", "Name can't be blank.");
        }

        // With a null id every row is compared. With an id that row is skipped, so saving a
        // process under its current name is not a duplicate.
        var duplicate = await managerContext.AllocationProcesses
            .AsNoTracking()
            .AnyAsync(p => p.Name == data.Name && (id == null || p.Id != id))
            .ConfigureAwait(false);
        if (duplicate)
        {
            return Error.Conflict("AllocationProcess.DuplicateName", $"An allocation process named '{data.Name}' already exists.");
        }

        return Result.Success;
    }

    private static void Apply(AllocationProcess process, AddOrUpdateAllocationProcess data, string updatedBy, DateTime now)
    {
        process.Name = data.Name;
        process.Description = data.Description;
        process.UpdatedBy = updatedBy;
        process.UpdatedDateTime = now;

        // A null exclusions value keeps the stored one. Processes that are not inventory processes
        // ignore the value.
        if (process is AllocationInventoryProcess inventoryProcess && data.InventoryLocationTypeExclusions is not null)
        {
            inventoryProcess.InventoryLocationTypeExclusions = data.InventoryLocationTypeExclusions.Value;
        }

        // Owned JSON values are replaced, not edited, so EF sees the change. A factor left null
        // keeps what the process had.
        if (process is AllocationInventoryAutoProcess auto)
        {
            // Example: a request with only InventoryAge set replaces that factor with a fresh copy
            // and keeps the other six as stored.
            auto.OrderAge = Copy(data.OrderAge) ?? auto.OrderAge;
            auto.OrderShipByDeadline = Copy(data.OrderShipByDeadline) ?? auto.OrderShipByDeadline;
            auto.ItemValue = Copy(data.ItemValue) ?? auto.ItemValue;
            auto.OrderCompletion = Copy(data.OrderCompletion) ?? auto.OrderCompletion;
            auto.InventoryAge = Copy(data.InventoryAge) ?? auto.InventoryAge;
            auto.LotExpiration = Copy(data.LotExpiration) ?? auto.LotExpiration;
            auto.QuantityUsage = Copy(data.QuantityUsage) ?? auto.QuantityUsage;
        }
    }

    /// <summary>
    /// Returns a new ScoringFactor, so the entity never holds the request's own instance.
    /// </summary>
    private static ScoringFactor? Copy(ScoringFactor? factor) =>
        factor is null ? null : new ScoringFactor(factor.Weight, factor.Multiplier);
}
