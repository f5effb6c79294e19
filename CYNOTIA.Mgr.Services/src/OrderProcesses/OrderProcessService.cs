/*
 * Creates, reads, updates and deletes order processes and their links to user groups, each public
 * method saving its own changes. CreateAsync and UpdateAsync share ValidateAsync, which checks the
 * caller, a unique name and that referenced processes exist. They also share Apply, which copies
 * the common fields and stamps the updater and time. Create picks the subtype from Type, while
 * update refuses any change of type. Reads by id or name use no tracking. DeleteAsync refuses a
 * process used by orders, clears app-setting defaults that point at it, and removes its user-group
 * links in the same save.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.OrderProcesses.Models;

namespace CYNOTIA.Mgr.Services.OrderProcesses;

/// <summary>
/// Default implementation of IOrderProcessService. A fulfillable process is stored as a
/// FulfillableOrderProcess (it needs a packing process), a work order process as a WorkOrderProcess.
/// </summary>
public class OrderProcessService : IOrderProcessService
{
    /// <summary>
    /// The one context every method queries and saves through.
    /// </summary>
    private readonly ManagerContext _db;

    public OrderProcessService(ManagerContext db)
    {
        _db = db;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<OrderProcess>> GetOrderProcessAsync(Guid id)
    {
        // Read without tracking, so changes a caller makes to the returned entity are not saved by
        // this context.
        var orderProcess = await _db.OrderProcesses
            .AsNoTracking()
            .FirstOrDefaultAsync(op => op.Id == id)
            .ConfigureAwait(false);

        if (orderProcess is null)
        {
            return Error.NotFound("General.NotFound", "Could not find order process.");
        }

        return orderProcess;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<OrderProcess>> GetOrderProcessAsync(string name)
    {
        // A blank name is rejected before any query runs.
        if (string.IsNullOrWhiteSpace(name))
        {
            return Error.Validation("General.Validation", "Order process name can't be blank.");
        }

        // Matches the name as the database compares it and returns the first row found.
        var orderProcess = await _db.OrderProcesses
            .AsNoTracking()
            .FirstOrDefaultAsync(op => op.Name == name)
            .ConfigureAwait(false);

        if (orderProcess is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find order process '{name}'.");
        }

        return orderProcess;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateOrderProcess data, string updatedBy)
    {
        // A null excludeId makes the name check count every existing process.
        var validation = await ValidateAsync(data, updatedBy, null).ConfigureAwait(false);
        if (validation.IsError)
        {
            return validation.Errors;
        }

        // For a Fulfillable request, ValidateAsync has already required PackingProcessId, so
        // reading .Value here finds a set value.
        OrderProcess orderProcess = data.Type == OrderProcessType.WorkOrder
            ? new WorkOrderProcess()
            : new FulfillableOrderProcess { PackingProcessId = data.PackingProcessId!.Value };

        Apply(orderProcess, data, updatedBy);
        // Apply has just stamped UpdatedDateTime; copying it makes the created and updated times
        // equal on a new row.
        orderProcess.CreatedDateTime = orderProcess.UpdatedDateTime;

        _db.OrderProcesses.Add(orderProcess);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The id is read after the save, from the entity that was added.
        return orderProcess.Id;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateOrderProcess data, string updatedBy)
    {
        // The null-conditional covers both a null request and a request without an id.
        if (data?.Id is not Guid id)
        {
            return Error.Validation("General.Validation", "Order process id is required.");
        }

        // Loaded with tracking so the changes made by Apply are written by the save below.
        var orderProcess = await _db.OrderProcesses.FirstOrDefaultAsync(op => op.Id == id).ConfigureAwait(false);
        if (orderProcess is null)
        {
            return Error.NotFound("General.NotFound", "Could not find order process.");
        }

        // The stored row's subtype fixes the type, so a request can't turn one kind into the other.
        if (orderProcess.Type != data.Type)
        {
            return Error.Validation("General.Validation", "The type of an order process can't be changed.");
        }

        // Runs after the existence and type checks. Passing the id lets the process keep its own
        // name without a conflict.
        var validation = await ValidateAsync(data, updatedBy, id).ConfigureAwait(false);
        if (validation.IsError)
        {
            return validation.Errors;
        }

        Apply(orderProcess, data, updatedBy);
        // Only fulfillable processes carry a packing process. Because the request's Type equals
        // the stored type, ValidateAsync has required the id here; for work order processes the
        // requested packing id is ignored.
        if (orderProcess is FulfillableOrderProcess fulfillable)
        {
            fulfillable.PackingProcessId = data.PackingProcessId!.Value;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> CreateOrderProcessToUserGroupAsync(Guid orderProcessId, int userGroupId)
    {
        // The checks run in order (process, then group, then an existing link), and the first
        // failure is returned without saving.
        if (!await _db.OrderProcesses.AnyAsync(op => op.Id == orderProcessId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find order process.");
        }

        if (!await _db.UserGroups.AnyAsync(ug => ug.Id == userGroupId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find user group.");
        }

        if (await _db.OrderProcessesToUserGroups.AnyAsync(l => l.OrderProcessId == orderProcessId && l.UserGroupId == userGroupId).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "The order process is already assigned to this user group.");
        }

        var now = DateTime.UtcNow;
        // Both timestamps come from one reading of the clock.
        var link = new OrderProcessToUserGroup
        {
            OrderProcessId = orderProcessId,
            UserGroupId = userGroupId,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };

        _db.OrderProcessesToUserGroups.Add(link);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The link's own id is returned. RemoveUserGroupFromOrderProcessAsync takes this id rather
        // than the process and group pair.
        return link.Id;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> AssignOrderProcessToUserGroupsAsync(Guid orderProcessId, IEnumerable<int> userGroupIds)
    {
        // Duplicates are removed so one group is neither linked twice nor reported twice as
        // missing.
        var groupIds = userGroupIds.Distinct().ToList();

        if (!await _db.OrderProcesses.AnyAsync(op => op.Id == orderProcessId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find order process.");
        }

        // The group ids go into one query as a list, so one round trip checks them all.
        var foundGroupIds = await _db.UserGroups
            .Where(ug => groupIds.Contains(ug.Id))
            .Select(ug => ug.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        // All or nothing: any unknown group fails the call before a link is added. For input 1, 2,
        // 2, 5 where 5 is unknown, the error names only 5.
        var missingGroupIds = groupIds.Except(foundGroupIds).ToList();
        if (missingGroupIds.Count > 0)
        {
            return Error.NotFound("General.NotFound", $"Could not find user groups with the following IDs: {string.Join(", ", missingGroupIds)}.");
        }

        // Groups already linked are left as they are, so assigning twice is not an error.
        var linkedGroupIds = await _db.OrderProcessesToUserGroups
            .Where(l => l.OrderProcessId == orderProcessId && groupIds.Contains(l.UserGroupId))
            .Select(l => l.UserGroupId)
            .ToListAsync()
            .ConfigureAwait(false);

        var now = DateTime.UtcNow;
        // Only groups not yet linked get a new link. An empty input or a fully linked set saves
        // nothing and still succeeds.
        foreach (var groupId in groupIds.Except(linkedGroupIds))
        {
            _db.OrderProcessesToUserGroups.Add(new OrderProcessToUserGroup
            {
                OrderProcessId = orderProcessId,
                UserGroupId = groupId,
                CreatedDateTime = now,
                UpdatedDateTime = now,
            });
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> RemoveOrderProcessFromUserGroupsAsync(Guid orderProcessId, IEnumerable<int> userGroupIds)
    {
        // Group ids are not checked for existence here; ids without a link are simply ignored.
        var groupIds = userGroupIds.Distinct().ToList();

        if (!await _db.OrderProcesses.AnyAsync(op => op.Id == orderProcessId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find order process.");
        }

        // Only links of this process for the given groups are loaded and removed.
        var links = await _db.OrderProcessesToUserGroups
            .Where(l => l.OrderProcessId == orderProcessId && groupIds.Contains(l.UserGroupId))
            .ToListAsync()
            .ConfigureAwait(false);

        // An empty match removes nothing and still returns success.
        _db.OrderProcessesToUserGroups.RemoveRange(links);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteAsync(Guid id)
    {
        // The user-group links are included so they can be removed in the same save as the
        // process.
        var orderProcess = await _db.OrderProcesses
            .Include(op => op.UserGroups)
            .FirstOrDefaultAsync(op => op.Id == id)
            .ConfigureAwait(false);

        if (orderProcess is null)
        {
            return Error.NotFound("General.NotFound", "Could not find order process.");
        }

        // The orders check runs before anything is changed, so a refused delete leaves settings
        // and links as they were.
        if (await _db.Orders.AnyAsync(o => o.OrderProcessId == id).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"Order process '{orderProcess.Name}' is assigned to orders and can't be deleted.");
        }

        // A process used as a default in the app settings stops being the default.
        var settings = await _db.AppSettings
            .Where(s => s.DefaultFulfillableOrderProcessId == id || s.DefaultWorkOrderProcessId == id)
            .ToListAsync()
            .ConfigureAwait(false);

        // A settings row may use the id in both default columns; each column is checked and
        // cleared separately.
        foreach (var setting in settings)
        {
            if (setting.DefaultFulfillableOrderProcessId == id)
            {
                setting.DefaultFulfillableOrderProcessId = null;
            }

            if (setting.DefaultWorkOrderProcessId == id)
            {
                setting.DefaultWorkOrderProcessId = null;
            }
        }

        // Link removals, cleared defaults and the process removal are committed together by the
        // single save below.
        _db.OrderProcessesToUserGroups.RemoveRange(orderProcess.UserGroups);
        _db.OrderProcesses.Remove(orderProcess);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> RemoveUserGroupFromOrderProcessAsync(Guid orderProcessToUserGroupId)
    {
        // Looked up by the link's id as returned by CreateOrderProcessToUserGroupAsync.
        var link = await _db.OrderProcessesToUserGroups
            .FirstOrDefaultAsync(l => l.Id == orderProcessToUserGroupId)
            .ConfigureAwait(false);

        if (link is null)
        {
            return Error.NotFound("General.NotFound", "Could not find the order process assignment.");
        }

        _db.OrderProcessesToUserGroups.Remove(link);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Checks the caller, the name (unique among order processes) and that every referenced process
    /// exists; excludeId is the process being updated.
    /// </summary>
    private async Task<ErrorOr<Success>> ValidateAsync(AddOrUpdateOrderProcess data, string updatedBy, Guid? excludeId)
    {
        // The checks run in a fixed order (caller, data, name, uniqueness, then picking,
        // allocation, routing and packing processes), and the first failure is returned.
        // CreateAsync relies on this method for its null check of data.
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "Updated by can't be blank.");
        }

        if (data is null)
        {
            return Error.Validation("General.Validation", "Order process data can't be null.");
        }

        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return Error.Validation("General.Validation", "Order process name can't be blank.");
        }

        // With excludeId null, op.Id != excludeId holds for every row, so on create any existing
        // process with the name conflicts. On update the process's own row is left out.
        if (await _db.OrderProcesses.AnyAsync(op => op.Name == data.Name && op.Id != excludeId).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"An order process already exists with the name '{data.Name}'.");
        }

        // PickingProcessId is not nullable, so it is always checked; an unset Guid fails unless a
        // picking process has that id.
        if (!await _db.PickingProcesses.AnyAsync(pp => pp.Id == data.PickingProcessId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find picking process.");
        }

        // Allocation and routing processes are optional and checked only when an id is given.
        if (data.AllocationProcessId is Guid allocationProcessId
            && !await _db.AllocationProcesses.AnyAsync(ap => ap.Id == allocationProcessId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find allocation process.");
        }

        if (data.RoutingProcessId is Guid routingProcessId
            && !await _db.FulfillmentRoutingProcesses.AnyAsync(rp => rp.Id == routingProcessId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find fulfillment routing process.");
        }

        // A packing process is required and checked only for Fulfillable. For a work order request
        // it is not looked at.
        if (data.Type == OrderProcessType.Fulfillable)
        {
            if (data.PackingProcessId is not Guid packingProcessId)
            {
                return Error.Validation("General.Validation", "A fulfillable order process needs a packing process.");
            }

            if (!await _db.PackingProcesses.AnyAsync(pp => pp.Id == packingProcessId).ConfigureAwait(false))
            {
                return Error.NotFound("General.NotFound", "Could not find packing process.");
            }
        }

        return Result.Success;
    }

    /// <summary>
    /// Copies the fields shared by both subtypes. Null description and colours become empty
    /// strings, and null allocation and routing ids are copied as null, which clears them on
    /// update. Type, PackingProcessId and CreatedDateTime are not touched here.
    /// </summary>
    private static void Apply(OrderProcess orderProcess, AddOrUpdateOrderProcess data, string updatedBy)
    {
        orderProcess.Name = data.Name;
        orderProcess.Description = data.Description ?? string.Empty;
        orderProcess.AllocationTriggers = data.AllocationTriggers;
        orderProcess.BgColor = data.BgColor ?? string.Empty;
        orderProcess.FgColor = data.FgColor ?? string.Empty;
        orderProcess.PickingProcessId = data.PickingProcessId;
        orderProcess.AllocationProcessId = data.AllocationProcessId;
        orderProcess.RoutingProcessId = data.RoutingProcessId;
        orderProcess.UpdatedBy = updatedBy;
        orderProcess.UpdatedDateTime = DateTime.UtcNow;
    }
}
