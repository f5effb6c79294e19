/*
 * Creates, updates and deletes packing processes in the ManagerContext, and returns ErrorOr
 * results rather than throwing for expected failures. Create and update both reject a blank name
 * and any name that matches another packing process when compared without regard to case. Update
 * leaves its own record out of that check. Delete refuses while any fulfillable order process
 * still references the packing process, and it lists those processes' names. Each method commits
 * with a single SaveChangesAsync call.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PackingProcesses.Models;

namespace CYNOTIA.Mgr.Services.PackingProcesses;

public class PackingProcessService : IPackingProcessService
{
    private readonly ManagerContext _db;

    public PackingProcessService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdatePackingProcess data, string updatedBy)
    {
        if (string.IsNullOrEmpty(data.Name))
        {
            return Error.Validation("General.Validation", "Name can't be blank.");
        }

        // Both sides are upper-cased, so "Box" and "BOX" count as the same name.
        if (await _db.PackingProcesses.AnyAsync(a => a.Name.ToUpper().Equals(data.Name.ToUpper())).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "A Packing Process with the same name already exists.");
        }

        // One captured timestamp fills both fields, so a new record's created and updated times
        // are identical.
        var now = DateTime.UtcNow;
        var packingProcess = new PackingProcess
        {
            Name = data.Name,
            Description = data.Description,
            SinglePackagePerFulfillment = data.SinglePackagePerFulfillment,
            UpdatedBy = updatedBy,
            UpdatedDateTime = now,
            CreatedDateTime = now
        };
        _db.PackingProcesses.Add(packingProcess);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Id is read after the save, when EF Core has populated it on the tracked entity.
        return packingProcess.Id;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdatePackingProcess data, string updatedBy)
    {
        if (!data.Id.HasValue)
        {
            return Error.Validation("General.Validation", "Packing Process id is required for update.");
        }

        if (string.IsNullOrEmpty(data.Name))
        {
            return Error.Validation("General.Validation", "Name can't be blank.");
        }

        // The record's own id is left out, so keeping its current name or changing only its casing
        // is not treated as a conflict.
        if (await _db.PackingProcesses.AnyAsync(a => a.Name.ToUpper().Equals(data.Name.ToUpper()) && a.Id != data.Id).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "A Packing Process with the same name already exists.");
        }

        // This lookup runs after the name check, so an unknown id paired with a clashing name
        // returns Conflict rather than NotFound.
        var existing = await _db.PackingProcesses.FirstOrDefaultAsync(o => o.Id == data.Id).ConfigureAwait(false);
        if (existing is null)
        {
            return Error.NotFound("General.NotFound", "Packing Process not found.");
        }

        existing.Name = data.Name;
        existing.Description = data.Description;
        existing.SinglePackagePerFulfillment = data.SinglePackagePerFulfillment;
        existing.UpdatedBy = updatedBy;
        // CreatedDateTime is not touched, so it keeps its original value.
        existing.UpdatedDateTime = DateTime.UtcNow;
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(Guid id)
    {
        var packingProcessToDelete = await _db.PackingProcesses.FirstOrDefaultAsync(a => a.Id == id).ConfigureAwait(false);
        if (packingProcessToDelete is null)
        {
            return Error.NotFound("General.NotFound", "Packing Process not found.");
        }

        // Check if any order processes are still associated with this packing process
        var associatedOrderProcessNames = await _db.OrderProcesses
            .OfType<FulfillableOrderProcess>()
            .Where(op => op.PackingProcessId == id)
            .Select(op => op.Name)
            .ToListAsync()
            .ConfigureAwait(false);

        // For example, linked processes "A" and "B" make the message end with "A, B".
        if (associatedOrderProcessNames.Count > 0)
        {
            var orderProcessNames = string.Join(", ", associatedOrderProcessNames);
            return Error.Conflict("General.Conflict", $"Cannot delete packing process because it is still associated with the following order processes: {orderProcessNames}");
        }

        _db.PackingProcesses.Remove(packingProcessToDelete);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
