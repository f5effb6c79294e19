/*
 * Copies legacy box and group data into the new tables, one item at a time, and records per-item
 * outcomes in a SyncResult instead of failing the whole run. The box migration loads every legacy
 * box, checks it against existing template names and codes, adds new templates to the shared
 * DbContext and saves them once at the end. The group migration finds live users with a legacy
 * group but no user group, creates one user group per distinct legacy group through
 * UserGroupService, and builds a legacy-to-new id map. It then sets each mapped user's UserGroupId
 * and saves the tracked users. A blank updatedBy is rejected before any query runs.
 */
using Dapper;
using ErrorOr;
using LinqKit;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq.Expressions;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Transition.Models;
using CYNOTIA.Mgr.Services.UserGroups.Models;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// Legacy → new order management data migration, phase by phase.
/// </summary>
public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// Phase 1: copies the legacy box catalog (<c>BoxConfigs</c>) into the target
    /// package catalog (<c>ShippingPackageTemplate</c>). Dimensions are copied
    /// as-is. Boxes whose name or package code already exists are skipped.
    /// </summary>
    public async Task<ErrorOr<SyncResult>> MigrateBoxConfigsAsync(
        string? updatedBy,
        CancellationToken cancellationToken = default
    )
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return TransitionErrors.UserRequired;
        }

        var result = new SyncResult();
        // The whole legacy table is read untracked, because these rows are only read and never
        // changed.
        var legacyBoxes = await DbContext
            .BoxConfigs.AsNoTracking()
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        // With no legacy boxes, every counter stays zero and no save runs.
        if (legacyBoxes.Count == 0)
        {
            result.CompletedUtc = DateTime.UtcNow;
            return result;
        }

        // Only the name and code of each template are fetched, since nothing else is used for
        // duplicate checks.
        var existing = await DbContext
            .ShippingPackageTemplates.AsNoTracking()
            .Select(t => new { t.Name, t.PackageCode })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        // Blank values are left out, and the comparison ignores case, so "Small" and "SMALL" count
        // as the same name.
        var existingNames = existing
            .Select(t => t.Name)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var existingCodes = existing
            .Select(t => t.PackageCode)
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var box in legacyBoxes)
        {
            result.TotalProcessed++;
            try
            {
                // Each field falls back to the other. Name "  " with BoxCode " B12 " gives name
                // and code "B12". Name " Small " with a null BoxCode gives "Small" for both.
                var name = string.IsNullOrWhiteSpace(box.Name) ? box.BoxCode?.Trim() : box.Name.Trim();
                var packageCode = string.IsNullOrWhiteSpace(box.BoxCode) ? box.Name?.Trim() : box.BoxCode.Trim();

                // This can only be true when both the name and the code are blank.
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(packageCode))
                {
                    result.Errored++;
                    result.Errors.Add($"BoxConfig {box.Id}: name and code are both blank.");
                    continue;
                }

                // A match on either the name or the code is enough to skip the box.
                if (existingNames.Contains(name) || existingCodes.Contains(packageCode))
                {
                    result.Skipped++;
                    continue;
                }

                // The template is only staged here. The box type is cast straight to its numeric
                // value with no range check.
                DbContext.ShippingPackageTemplates.Add(
                    new ShippingPackageTemplate
                    {
                        Name = name,
                        PackageCode = packageCode,
                        ShippingPackageType = (CYNOTIA.Mgr.Dom.Entities.Enums.ShippingPackageType)box.BoxType,
                        Length = box.Length,
                        Width = box.Width,
                        Height = box.Height,
                        PackageWeight = box.BoxWeight,
                        Upc = box.Upc,
                        Sequence = box.Sequence,
                        IsDefault = box.IsDefault
                    }
                );
                // Recording the new values blocks duplicates within the same run. If two legacy
                // boxes are both named "Small", the second is skipped.
                existingNames.Add(name);
                existingCodes.Add(packageCode);
                result.Created++;
            }
            catch (Exception ex)
            {
                // This catches only failures while building or staging the template. The save
                // below sits outside the loop, so a save failure escapes the method.
                result.Errored++;
                result.Errors.Add($"BoxConfig {box.Id} ({box.Name ?? box.BoxCode}): {ex.Message}");
                Logger.LogError(ex, "Failed to migrate BoxConfig {BoxConfigId}", box.Id);
            }
        }

        // A single save writes every staged template at once.
        if (result.Created > 0)
        {
            await DbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        result.CompletedUtc = DateTime.UtcNow;
        return result;
    }

    /// <summary>
    /// Phase 2: user groups, before users. Every legacy group referenced by a user
    /// that is not deleted and not yet linked to a user group becomes a new user
    /// group; the users are then linked to it. <see cref="SyncResult.Skipped"/>
    /// holds the number of users linked.
    /// </summary>
    public async Task<ErrorOr<SyncResult>> MigrateUserGroupsAsync(
        string? updatedBy,
        CancellationToken cancellationToken = default
    )
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return TransitionErrors.UserRequired;
        }

        var result = new SyncResult();
        // Users are loaded with tracking because their UserGroupId is changed and saved at the
        // end. Users named "DELETED_USER" are left out.
        var users = await DbContext
            .Users.Where(u => u.UserName != "DELETED_USER" && u.GroupId != null && u.UserGroupId == null)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        if (users.Count == 0)
        {
            result.CompletedUtc = DateTime.UtcNow;
            return result;
        }

        // Each legacy group is handled once, however many users refer to it.
        List<int> legacyGroupIds = [.. users.Select(u => u.GroupId!.Value).Distinct()];
        // A group id with no matching row here is reported as an error in the loop below.
        var legacyGroups = await DbContext
            .Groups.Where(g => legacyGroupIds.Contains(g.Id))
            .ToDictionaryAsync(g => g.Id, g => g, cancellationToken)
            .ConfigureAwait(false);

        // Unlike the box sets, this set uses the default case-sensitive string comparison.
        var existingGroupNames = await DbContext
            .UserGroups.Select(ug => ug.Name)
            .ToHashSetAsync(cancellationToken)
            .ConfigureAwait(false);
        var groupIdMap = new Dictionary<int, int>();

        foreach (var legacyGroupId in legacyGroupIds)
        {
            // Cancelling throws before the try block, so it leaves the method without linking any
            // users.
            cancellationToken.ThrowIfCancellationRequested();
            result.TotalProcessed++;

            try
            {
                if (!legacyGroups.TryGetValue(legacyGroupId, out var legacyGroup))
                {
                    result.Errored++;
                    result.Errors.Add($"Group {legacyGroupId}: source group was deleted.");
                    continue;
                }

                // Each legacy group gets its own user group; the name is built
                // against the names already taken.
                var name = BuildMigratedUserGroupName(legacyGroup.Name, existingGroupNames);
                // The returned Value is used as the new user group's id.
                var createResult = await UserGroupService
                    .CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = name, UpdatedBy = updatedBy })
                    .ConfigureAwait(false);
                if (createResult.IsError)
                {
                    result.Errored++;
                    // Only the first error description is recorded.
                    result.Errors.Add($"Group {legacyGroupId} ({legacyGroup.Name}): {createResult.Errors[0].Description}");
                    continue;
                }

                // Track the name as taken and remember the mapping for user linking.
                existingGroupNames.Add(name);
                // Only groups that were created get an entry, and user linking depends on these
                // entries.
                groupIdMap[legacyGroupId] = createResult.Value;
                result.Created++;
            }
            catch (Exception ex)
            {
                result.Errored++;
                result.Errors.Add($"Group {legacyGroupId}: {ex.Message}");
                Logger.LogError(
                    ex,
                    "Failed to create migrated user group for legacy group {GroupId}",
                    legacyGroupId
                );
            }
        }

        var usersLinked = 0;
        // Users whose group failed keep a null UserGroupId, so a later run picks them up again.
        foreach (var user in users)
        {
            if (user.GroupId is int legacyGroupId && groupIdMap.TryGetValue(legacyGroupId, out var userGroupId))
            {
                user.UserGroupId = userGroupId;
                usersLinked++;
            }
        }

        // The save runs even when no user was linked.
        await DbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Skipped is reused to report the number of users linked.
        result.Skipped = usersLinked;
        result.CompletedUtc = DateTime.UtcNow;
        return result;
    }
}
