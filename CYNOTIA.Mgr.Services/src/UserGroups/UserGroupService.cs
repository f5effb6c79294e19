/*
 * Reads, creates, updates, duplicates, deletes and lists user groups through the ManagerContext,
 * returning not-found, validation and conflict errors as ErrorOr values instead of throwing.
 * Create, update and duplicate first check the name with ValidateNameAsync. They then set the
 * scalar fields and fill each settings section by reflection: Copy builds a new section, and
 * CopyInto matches public properties by name and type. Each write method saves its changes with
 * one SaveChangesAsync call at the end.
 */
using System.Collections;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.UserGroups.Models;

namespace CYNOTIA.Mgr.Services.UserGroups;

/// <summary>
/// Default implementation of IUserGroupService. Group names are unique; the fifteen settings
/// sections are copied field by field from the request sections, whose members carry the same
/// names as the entity's.
/// </summary>
public class UserGroupService : IUserGroupService
{
    private readonly ManagerContext _db;

    public UserGroupService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<UserGroup>> GetUserGroupAsync(int userGroupId)
    {
        // Loaded without tracking, so changes a caller makes to the returned group are not saved
        // by this context; the order process links come with it through the Include.
        var userGroup = await _db.UserGroups
            .AsNoTracking()
            .Include(ug => ug.OrderProcesses)
            .FirstOrDefaultAsync(ug => ug.Id == userGroupId)
            .ConfigureAwait(false);

        if (userGroup == null)
        {
            return Error.NotFound(description: "Could not find user group.");
        }

        return userGroup;
    }

    public async Task<ErrorOr<int>> CreateUserGroupAsync(AddOrUpdateUserGroup data)
    {
        // A null id means a group with this name conflicts no matter which group holds it.
        var nameError = await ValidateNameAsync(data.Name, null).ConfigureAwait(false);
        if (nameError is { } error)
        {
            return error;
        }

        // A null request section still yields a section: Copy constructs the target first, and
        // CopyInto returns early on a null source, so the entity gets default values.
        var userGroup = new UserGroup
        {
            HomeSettings = Copy<UserGroupHomeSettings>(data.HomeSettings),
            ReceivingSettings = Copy<UserGroupReceivingSettings>(data.ReceivingSettings),
            ReceivingBlindSettings = Copy<UserGroupReceivingBlindSettings>(data.ReceivingBlindSettings),
            ReceivingPutawaySettings = Copy<UserGroupReceivingPutawaySettings>(data.ReceivingPutawaySettings),
            PickingSettings = Copy<UserGroupPickingSettings>(data.PickingSettings),
            PackingSettings = Copy<UserGroupPackingSettings>(data.PackingSettings),
            PackOneSettings = Copy<UserGroupPackOneSettings>(data.PackOneSettings),
            AssemblySettings = Copy<UserGroupAssemblySettings>(data.AssemblySettings),
            ReplenPickSettings = Copy<UserGroupReplenPickSettings>(data.ReplenPickSettings),
            ReplenPutSettings = Copy<UserGroupReplenPutSettings>(data.ReplenPutSettings),
            CycleCountSettings = Copy<UserGroupCycleCountSettings>(data.CycleCountSettings),
            InventoryPullSettings = Copy<UserGroupInvPullSettings>(data.InvPullSettings),
            InventoryPutSettings = Copy<UserGroupInvPutSettings>(data.InvPutSettings),
            InventoryMoveSettings = Copy<UserGroupInvMoveSettings>(data.InvMoveSettings),
            InventoryBulkMoveSettings = Copy<UserGroupInvBulkMoveSettings>(data.InvBulkMoveSettings),
        };

        ApplyGroupFields(userGroup, data);

        _db.UserGroups.Add(userGroup);
        // Saving assigns the generated key, which is read as the result just below.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return userGroup.Id;
    }

    /// <summary>
    /// Overwrites the name, the session fields and every settings section.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateUserGroupAsync(AddOrUpdateUserGroup data)
    {
        // Loaded with tracking, so the field and section edits below are written by the single
        // SaveChangesAsync.
        var userGroup = await _db.UserGroups
            .FirstOrDefaultAsync(ug => ug.Id == data.Id)
            .ConfigureAwait(false);

        if (userGroup == null)
        {
            return Error.NotFound(description: "Could not find user group.");
        }

        // Passing the group's own id lets it keep its current name without a conflict.
        var nameError = await ValidateNameAsync(data.Name, userGroup.Id).ConfigureAwait(false);
        if (nameError is { } error)
        {
            return error;
        }

        ApplyGroupFields(userGroup, data);

        // Sections are updated in place rather than replaced; a null request section leaves the
        // stored section unchanged.
        CopyInto(data.HomeSettings, userGroup.HomeSettings);
        CopyInto(data.ReceivingSettings, userGroup.ReceivingSettings);
        CopyInto(data.ReceivingBlindSettings, userGroup.ReceivingBlindSettings);
        CopyInto(data.ReceivingPutawaySettings, userGroup.ReceivingPutawaySettings);
        CopyInto(data.PickingSettings, userGroup.PickingSettings);
        CopyInto(data.PackingSettings, userGroup.PackingSettings);
        CopyInto(data.PackOneSettings, userGroup.PackOneSettings);
        CopyInto(data.AssemblySettings, userGroup.AssemblySettings);
        CopyInto(data.ReplenPickSettings, userGroup.ReplenPickSettings);
        CopyInto(data.ReplenPutSettings, userGroup.ReplenPutSettings);
        CopyInto(data.CycleCountSettings, userGroup.CycleCountSettings);
        CopyInto(data.InvPullSettings, userGroup.InventoryPullSettings);
        CopyInto(data.InvPutSettings, userGroup.InventoryPutSettings);
        CopyInto(data.InvMoveSettings, userGroup.InventoryMoveSettings);
        CopyInto(data.InvBulkMoveSettings, userGroup.InventoryBulkMoveSettings);

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// The copy takes the session fields, every settings section and the order process links of
    /// the existing group, under the new name; users are not copied.
    /// </summary>
    public async Task<ErrorOr<int>> DuplicateUserGroupAsync(DuplicateUserGroup data)
    {
        // Read untracked because it is only a source of values; the copy is a separate new entity.
        var existing = await _db.UserGroups
            .AsNoTracking()
            .Include(ug => ug.OrderProcesses)
            .FirstOrDefaultAsync(ug => ug.Id == data.ExistingId)
            .ConfigureAwait(false);

        if (existing == null)
        {
            return Error.NotFound(description: "Could not find user group.");
        }

        var nameError = await ValidateNameAsync(data.NewName, null).ConfigureAwait(false);
        if (nameError is { } error)
        {
            return error;
        }

        // Sections are copied from the existing entity's sections of the same types, so every
        // writable property whose name and type match is carried over.
        var copy = new UserGroup
        {
            Name = data.NewName,
            EnableSessionTimeout = existing.EnableSessionTimeout,
            InactiveTimeframe = existing.InactiveTimeframe,
            RapidScanDelay = existing.RapidScanDelay,
            UpdatedBy = data.UpdatedBy,
            HomeSettings = Copy<UserGroupHomeSettings>(existing.HomeSettings),
            ReceivingSettings = Copy<UserGroupReceivingSettings>(existing.ReceivingSettings),
            ReceivingBlindSettings = Copy<UserGroupReceivingBlindSettings>(existing.ReceivingBlindSettings),
            ReceivingPutawaySettings = Copy<UserGroupReceivingPutawaySettings>(existing.ReceivingPutawaySettings),
            PickingSettings = Copy<UserGroupPickingSettings>(existing.PickingSettings),
            PackingSettings = Copy<UserGroupPackingSettings>(existing.PackingSettings),
            PackOneSettings = Copy<UserGroupPackOneSettings>(existing.PackOneSettings),
            AssemblySettings = Copy<UserGroupAssemblySettings>(existing.AssemblySettings),
            ReplenPickSettings = Copy<UserGroupReplenPickSettings>(existing.ReplenPickSettings),
            ReplenPutSettings = Copy<UserGroupReplenPutSettings>(existing.ReplenPutSettings),
            CycleCountSettings = Copy<UserGroupCycleCountSettings>(existing.CycleCountSettings),
            InventoryPullSettings = Copy<UserGroupInvPullSettings>(existing.InventoryPullSettings),
            InventoryPutSettings = Copy<UserGroupInvPutSettings>(existing.InventoryPutSettings),
            InventoryMoveSettings = Copy<UserGroupInvMoveSettings>(existing.InventoryMoveSettings),
            InventoryBulkMoveSettings = Copy<UserGroupInvBulkMoveSettings>(existing.InventoryBulkMoveSettings),
        };

        // Only the OrderProcessId of each link is carried; the new links are added through the
        // copy's collection and saved with it as one graph.
        copy.OrderProcesses.AddRange(existing.OrderProcesses.Select(op => new OrderProcessToUserGroup
        {
            OrderProcessId = op.OrderProcessId,
            UpdatedBy = data.UpdatedBy,
        }));

        _db.UserGroups.Add(copy);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return copy.Id;
    }

    /// <summary>
    /// The group's users are left without a group, and its order process links are removed.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteUserGroupAsync(int userGroupId)
    {
        var userGroup = await _db.UserGroups
            .Include(ug => ug.Users)
            .Include(ug => ug.OrderProcesses)
            .FirstOrDefaultAsync(ug => ug.Id == userGroupId)
            .ConfigureAwait(false);

        if (userGroup == null)
        {
            return Error.NotFound(description: "Could not find user group.");
        }

        // Users are loaded by the Include, so each one in the group keeps its row but ends up with
        // no group.
        foreach (var user in userGroup.Users)
        {
            user.UserGroupId = null;
        }

        // The links are removed along with the group and saved in the same call.
        _db.OrderProcessesToUserGroups.RemoveRange(userGroup.OrderProcesses);
        _db.UserGroups.Remove(userGroup);

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// One row per group, by name, with its user count and its order process names joined by ", ".
    /// </summary>
    public async Task<List<UserGroupGridDisplay>> GetUserGroupGridDisplay()
    {
        // The user count and process names are computed in the query projection, so no user or
        // link entities are loaded.
        var rows = await _db.UserGroups
            .AsNoTracking()
            .OrderBy(ug => ug.Name)
            .Select(ug => new
            {
                ug.Id,
                ug.Name,
                TotalUsers = ug.Users.Count,
                OrderProcesses = ug.OrderProcesses.Select(op => op.OrderProcess.Name).ToList(),
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // The names are joined in memory after the query, sorted alphabetically. A group with no
        // order processes gets an empty string; one with "Pick" and "Bulk" gets "Bulk, Pick".
        return rows.Select(r => new UserGroupGridDisplay
        {
            Id = r.Id,
            Name = r.Name,
            TotalUsers = r.TotalUsers,
            OrderProcesses = string.Join(", ", r.OrderProcesses.OrderBy(n => n)),
        }).ToList();
    }

    private async Task<Error?> ValidateNameAsync(string name, int? userGroupId)
    {
        // Blank or whitespace-only names are rejected before any database query.
        if (string.IsNullOrWhiteSpace(name))
        {
            return Error.Validation(description: "User group name can't be blank.");
        }

        // With a null id every group is checked; with an id, that group itself is skipped. For
        // example, saving group 7 under its own name "Pickers" passes, but creating a second
        // "Pickers" returns Conflict.
        if (await _db.UserGroups.AnyAsync(ug => ug.Name == name && ug.Id != userGroupId).ConfigureAwait(false))
        {
            return Error.Conflict(description: $"A user group already exists with the name '{name}'.");
        }

        return null;
    }

    private static void ApplyGroupFields(UserGroup userGroup, AddOrUpdateUserGroup data)
    {
        userGroup.Name = data.Name;
        userGroup.EnableSessionTimeout = data.EnableSessionTimeout;
        // A missing timeframe is stored as 0.
        userGroup.InactiveTimeframe = data.InactiveTimeframe ?? 0;
        userGroup.RapidScanDelay = data.RapidScanDelay;
        userGroup.UpdatedBy = data.UpdatedBy;
        // Create and update both stamp the time in UTC here; the duplicate path sets its fields
        // directly instead.
        userGroup.UpdatedDateTime = DateTime.UtcNow;
    }

    /// <summary>
    /// The new() constraint lets a section be built even when the source is null.
    /// </summary>
    private static TTarget Copy<TTarget>(object? source) where TTarget : new()
    {
        var target = new TTarget();
        CopyInto(source, target);
        return target;
    }

    /// <summary>
    /// Copies each public property of <paramref name="source"/> onto the target property of the
    /// same name and type; lists are copied, not shared. A null source leaves the target as is.
    /// </summary>
    private static void CopyInto(object? source, object target)
    {
        if (source == null)
        {
            return;
        }

        // Only public properties the target can write are filled; read-only target properties are
        // left as constructed.
        foreach (var targetProperty in target.GetType().GetProperties().Where(p => p.CanWrite))
        {
            // The lookup uses the source's runtime type, so request models and entity sections of
            // different classes can feed each other by property name.
            var sourceProperty = source.GetType().GetProperty(targetProperty.Name);

            // Types must match exactly; for example, an int? source never fills an int target, and
            // that target keeps its current value.
            if (sourceProperty == null || sourceProperty.PropertyType != targetProperty.PropertyType)
            {
                continue;
            }

            object? value = sourceProperty.GetValue(source);

            // A list value goes through the constructor of the target's generic type that takes a
            // collection, so the target gets its own list with the same elements.
            if (value is IList list && targetProperty.PropertyType.IsGenericType)
            {
                value = Activator.CreateInstance(targetProperty.PropertyType, list);
            }

            // All other values, including non-list reference objects, are assigned as they are and
            // so are shared with the source.
            targetProperty.SetValue(target, value);
        }
    }
}
