/*
 * Holds the services, records and helpers that the other CycleCountService parts share. Task
 * queries are narrowed to available tasks and, when the user's group restricts counts by zone, to
 * the user's zones. For an applied count, AdjustToCountedQuantityAsync sets stock to the counted
 * figure. FinalizeAppliedCountAsync then stamps the location, logs history, raises one host
 * trigger and deletes the count chain through RemoveCountsAsync. Every part uses the same context,
 * so tracked changes made in one helper are written by the next SaveChangesAsync call.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.CycleCounts.Models;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Users;

namespace CYNOTIA.Mgr.Services.CycleCounts;

/// <summary>
/// The constructor, fields and shared helpers of the CycleCountService pieces.
/// </summary>
public partial class CycleCountService : ICycleCountService
{
    private readonly ManagerContext _db;
    private readonly IInventoryService _inventoryService;
    private readonly IUserService _userService;
    private readonly IAppSettingsService _appSettingsService;
    private readonly ILocationService _locationService;
    private readonly ILogger<CycleCountService> _logger;

    public CycleCountService(ManagerContext db, IInventoryService inventoryService, IUserService userService,
        IAppSettingsService appSettingsService, ILocationService locationService, ILogger<CycleCountService> logger)
    {
        _db = db;
        _inventoryService = inventoryService;
        _userService = userService;
        _appSettingsService = appSettingsService;
        _locationService = locationService;
        _logger = logger;
    }

    /// <summary>What an apply run hands on to each count it finalizes.</summary>
    private sealed record CycleCountApplyContext(bool IsTablet, string UpdatedBy,
        Action<CycleCountComplete>? LegacyHostTrigger, Action<InventoryCycleCountComplete>? NewHostTrigger);

    /// <summary>A count and the first count its chain starts from (null for a first count).</summary>
    private sealed record CountChain(CycleCountPerformed Count, CycleCountPerformed? ParentCount);

    /// <summary>Tasks nobody holds yet: no device and still available.</summary>
    private static Expression<Func<CycleCountTask, bool>> TasksAreAvailable()
        => t => t.DeviceId == null && t.Status == WorkQueueTaskStatus.Available;

    /// <summary>
    /// The zones a user may count in when the user's group restricts counts by zone; empty means no
    /// zone limit.
    /// </summary>
    private async Task<int[]> GetCountRestrictedZoneIdsAsync(User user, bool useFacility)
    {
        // A missing group, missing settings or a false flag all mean no restriction, which is
        // returned as an empty array.
        if (user.UserGroup?.CycleCountSettings?.RestrictCountsByZone != true)
            return [];

        var zoneIds = await _userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);
        return zoneIds.ToArray();
    }

    /// <summary>Narrows a task query to the user's count zones when the group restricts counts by zone.</summary>
    private async Task<ErrorOr<IQueryable<CycleCountTask>>> ApplyCountRestrictionAsync(IQueryable<CycleCountTask> query, User user)
    {
        // A user with no group, or a group without count settings, is refused before the query is
        // narrowed.
        var settings = user.UserGroup?.CycleCountSettings;
        if (settings is null)
            return Error.NotFound("General.NotFound", "User not assigned to a user group.");

        if (settings.RestrictCountsByZone)
        {
            // The zone ids are materialized into a list so EF Core can translate Contains into an
            // IN filter. Under the restriction, tasks at a location with no zone are dropped: a
            // user in zones 2 and 5 sees tasks only at zone 2 or 5 locations.
            var zoneIds = (await _userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false)).ToList();
            query = query.Where(t => t.Location.ZoneId != null && zoneIds.Contains(t.Location.ZoneId.Value));
        }

        // The query itself is wrapped and returned; it is not executed here.
        return ErrorOrFactory.From(query);
    }

    /// <summary>Finds the first count a recount hangs under.</summary>
    private async Task<ErrorOr<CountChain>> ResolveCountChainAsync(CycleCountPerformed count)
    {
        // A count without a parent is itself the first count.
        if (count.ParentCountId is null)
            return new CountChain(count, null);

        // The loaded navigation is used when present; otherwise the parent is read untracked. A
        // parent id that matches no row returns NotFound.
        var parent = count.ParentCount ?? await _db.CycleCountsPerformed.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == count.ParentCountId).ConfigureAwait(false);
        if (parent is null)
            return Error.NotFound("General.NotFound", "Could not find the parent count.");

        return new CountChain(count, parent);
    }

    /// <summary>
    /// Copies the count's ids and names next to the original, counted and current quantities, so a
    /// caller can show why a count was not applied. Missing navigations give empty strings.
    /// </summary>
    private static CycleCountConflict BuildConflict(CycleCountPerformed count, int currentQty) => new()
    {
        CycleCountId = count.Id,
        LocationId = count.LocationId,
        LocationName = count.Location?.Name ?? string.Empty,
        ItemId = count.ItemMasterId,
        ItemNumber = count.ItemMaster?.ItemNumber ?? string.Empty,
        LotId = count.LotId,
        OriginalQuantity = count.OriginalQuantity,
        CountedQuantity = count.Quantity,
        CurrentQuantity = currentQty,
    };

    /// <summary>Sets the stock of the count's item and lot at its location to the counted quantity.</summary>
    private async Task<ErrorOr<Success>> AdjustToCountedQuantityAsync(CycleCountPerformed count, int currentQty, int countedQty, string updatedBy)
    {
        // Nothing on hand and nothing counted: there is no row to set.
        if (currentQty == 0 && countedQty == 0)
            return Result.Success;

        // Quantity is the counted total for the item, lot and location, not a difference. The lot
        // is matched by id, and the current UTC time is passed as the last count time.
        return await _inventoryService.AdjustInventoryAsync(new AdjustInventory
        {
            ItemId = count.ItemMasterId,
            LocationId = count.LocationId,
            Quantity = countedQty,
            LotMatchById = true,
            LotId = count.LotId,
            LotNumber = count.Lot?.LotNumber ?? string.Empty,
            UserId = count.UserId,
            UpdatedBy = updatedBy,
            LastCycleCountDateTime = DateTime.UtcNow,
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Closes an applied count: stamps the location, writes the history row, raises the host
    /// trigger and removes the count chain with the tasks still open on it.
    /// </summary>
    private async Task<ErrorOr<Success>> FinalizeAppliedCountAsync(CycleCountPerformed count, CycleCountPerformed? parentCount,
        int oldQty, int newQty, CycleCountApplyContext ctx)
    {
        // The location is loaded tracked, so its stamp is saved with the history row in the single
        // SaveChangesAsync below. An unknown location skips the stamp, but the history row is
        // still written.
        var location = await _db.Locations.FirstOrDefaultAsync(l => l.Id == count.LocationId).ConfigureAwait(false);
        if (location != null)
        {
            location.LastCycleCountDateTime = DateTime.UtcNow;
            location.LastCycleCountUserId = count.UserId;
        }

        // The old and new quantities are stored as text, and the count's group goes into Notes.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.CycleCountComplete,
            User = ctx.UpdatedBy,
            Qty1 = oldQty.ToString(),
            Qty2 = newQty.ToString(),
            Location1 = count.Location?.Name,
            Area1 = count.Location?.Area?.Name,
            Zone1 = count.Location?.Zone?.Name,
            ItemNumber = count.ItemMaster?.ItemNumber,
            ItemDescription = count.ItemMaster?.ItemDescription,
            Lot = count.Lot?.LotNumber,
            RecordDateTime = DateTime.UtcNow,
            Notes = count.Group,
        });
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Only one trigger fires. The tablet flag picks the InventoryCycleCountComplete event;
        // otherwise the legacy CycleCountComplete event is used. If the chosen callback is null,
        // nothing is raised.
        if (ctx.IsTablet)
        {
            ctx.NewHostTrigger?.Invoke(new InventoryCycleCountComplete
            {
                ItemNumber = count.ItemMaster?.ItemNumber ?? string.Empty,
                ItemId = count.ItemMaster?.Uid ?? Guid.Empty,
                Quantity = newQty,
                OldQuantity = oldQty,
                LotNumber = count.Lot?.LotNumber,
                LocationName = count.Location?.Name,
                LocationId = count.Location?.Uid,
                ZoneName = count.Location?.Zone?.Name,
                ZoneId = count.Location?.Zone?.Uid,
                FacilityName = count.Location?.Facility?.Name,
                FacilityId = count.Location?.FacilityId,
            });
        }
        else
        {
            ctx.LegacyHostTrigger?.Invoke(new CycleCountComplete
            {
                ItemNumber = count.ItemMaster?.ItemNumber ?? string.Empty,
                ItemDescription = count.ItemMaster?.ItemDescription ?? string.Empty,
                Location = count.Location?.Name ?? string.Empty,
                LocationType = count.Location?.LocType ?? default,
                User = ctx.UpdatedBy,
                OldQuantity = oldQty,
                NewQuantity = newQty,
                Area = count.Location?.Area?.Name ?? string.Empty,
                CustomField1 = count.ItemMaster?.CustomField1 ?? string.Empty,
                CustomField2 = count.ItemMaster?.CustomField2 ?? string.Empty,
                CustomField3 = count.ItemMaster?.CustomField3 ?? string.Empty,
                CustomField4 = count.ItemMaster?.CustomField4 ?? string.Empty,
                ItemExternalId = count.ItemMaster?.ExternalId ?? string.Empty,
                Lot = count.Lot?.LotNumber ?? string.Empty,
                ClientCode = count.ItemMaster?.Client?.Prefix ?? string.Empty,
            });
        }

        // The chain is the count plus, for a recount, its first count. Passing the first count
        // also removes every other recount under it, because RemoveCountsAsync deletes the
        // children of each id.
        var chainIds = parentCount is null ? new List<int> { count.Id } : [count.Id, parentCount.Id];
        await RemoveCountsAsync(chainIds).ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>Deletes counts, the recounts under them and the tasks still open on them.</summary>
    private async Task RemoveCountsAsync(List<int> ids)
    {
        // Open tasks under the ids are deleted first, then the recounts that name one of the ids
        // as parent, then the counts themselves, so child rows are gone before the counts they
        // name. Only one level of children is reached. Each statement runs at once through
        // ExecuteDeleteAsync, outside the change tracker.
        await _db.CycleCountTasks.Where(t => t.ParentCountId != null && ids.Contains(t.ParentCountId.Value))
            .ExecuteDeleteAsync().ConfigureAwait(false);
        await _db.CycleCountsPerformed.Where(c => c.ParentCountId != null && ids.Contains(c.ParentCountId.Value))
            .ExecuteDeleteAsync().ConfigureAwait(false);
        await _db.CycleCountsPerformed.Where(c => ids.Contains(c.Id)).ExecuteDeleteAsync().ConfigureAwait(false);
    }
}
