/*
 * Carries the transition service's step forwarding, process and settings changes, go-live and
 * rollback, the preflight dashboard, zone and facility mapping, area/zone partition sync,
 * order-header sync, kit and BOM conversion, and the cleanup that undoes these. Many operations
 * first reject a blank updatedBy. They then load the first AppSettings row or the current attempt,
 * change tracked entities or run set-based ExecuteUpdateAsync statements, and save. Go-live is
 * refused unless the dashboard's preflight checks all pass. Rollback reverts the area/zone moves
 * before restoring the settings and marking the attempt rolled back. Several operations record the
 * attempt's progress through UpdateStepProgressAsync only after their own changes are saved.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Items.Conversion.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Create.Models;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// The interface members and helpers that no shipped piece holds, written from their names, the
/// Transition models and what the sibling pieces do.
/// </summary>
public partial class OrderManagementTransitionService
{
    /// <inheritdoc />
    public Task<ErrorOr<Success>> AdvanceStepAsync(TransitionStep step, string updatedBy, CancellationToken cancellationToken = default)
        => UpdateStepProgressAsync(step, updatedBy, cancellationToken);

    /// <inheritdoc />
    public Task<ErrorOr<SyncResult>> SyncBoxConfigsToShippingPackageTemplatesAsync(string updatedBy, CancellationToken cancellationToken = default)
        => MigrateBoxConfigsAsync(updatedBy, cancellationToken);

    /// <inheritdoc />
    public Task<ErrorOr<SyncResult>> SyncGroupsForUsersAsync(string updatedBy, CancellationToken cancellationToken = default)
        => MigrateUserGroupsAsync(updatedBy, cancellationToken);

    /// <inheritdoc />
    public async Task<ErrorOr<AreaZoneRevertResult>> RevertAreaZonePartitionsAsync(string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        // The revert needs the current attempt's id, so it can't run before an attempt exists.
        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null) return TransitionErrors.NoCurrentAttempt;
        // Unlike CancelAndRevertGoLiveAsync, this needs no live attempt, leaves the settings alone
        // and does not change the attempt's status.
        return await RevertAreaZoneMigrationAsync(attempt.Id, cancellationToken).ConfigureAwait(false);
    }

    #region Processes and settings

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> EnsureDefaultProcessesAsync(string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        // Only the first AppSettings row is read and changed. The method treats it as the single
        // settings record.
        var settings = await db.AppSettings.FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (settings is null) return TransitionErrors.AppSettingsNotFound;

        // The fulfillable, picking and packing processes are all looked up by the same default
        // name, so repeated calls reuse rows that already exist. Only a missing fulfillable
        // process leads to creating anything.
        var process = await db.FulfillableOrderProcesses
            .FirstOrDefaultAsync(p => p.Name == _defaultPackingProcessName, cancellationToken).ConfigureAwait(false);
        if (process is null)
        {
            // An existing picking process with that name is reused. A new one uses
            // PickMethod.Single.
            var picking = await db.PickingProcesses.FirstOrDefaultAsync(p => p.Name == _defaultPackingProcessName, cancellationToken).ConfigureAwait(false)
                ?? new PickingProcess { Name = _defaultPackingProcessName, PickMethod = PickMethod.Single, UpdatedBy = updatedBy };
            var packing = await db.PackingProcesses.FirstOrDefaultAsync(p => p.Name == _defaultPackingProcessName, cancellationToken).ConfigureAwait(false)
                ?? new PackingProcess { Name = _defaultPackingProcessName, UpdatedBy = updatedBy };
            process = new FulfillableOrderProcess
            {
                Name = _defaultPackingProcessName, Description = _defaultPackingProcessName, BgColor = string.Empty, FgColor = string.Empty,
                PickingProcess = picking, PackingProcess = packing, UpdatedBy = updatedBy,
            };
            // Adding the process also adds any newly built picking or packing process attached to
            // it. The ones loaded above are already tracked and are only linked.
            db.FulfillableOrderProcesses.Add(process);
        }

        // The default pointer is only filled when empty; an operator's choice is kept.
        if (settings.DefaultFulfillableOrderProcessId is null) settings.DefaultFulfillableOrderProcess = process;
        // Because the navigation is set rather than the id, EF Core fills in the new process's key
        // when the process and the settings are saved together here.
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<List<OrderProcessListItem>>> GetOrderProcessListAsync(CancellationToken cancellationToken = default)
    {
        // Returns an empty list, not an error, when no fulfillable process exists.
        return await db.FulfillableOrderProcesses.AsNoTracking()
            .OrderBy(p => p.Name)
            .Select(p => new OrderProcessListItem { Id = p.Id, Name = p.Name })
            .ToListAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<int>> ApplyDefaultOrderProcessToAllOrdersAsync(Guid orderProcessId, string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        if (!await db.OrderProcesses.AnyAsync(p => p.Id == orderProcessId, cancellationToken).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", $"Order process {orderProcessId} not found.");

        // One timestamp is taken so that every updated order gets the same UpdatedDateTime.
        var now = DateTime.UtcNow;
        // ExecuteUpdateAsync runs a single set-based UPDATE in the database without the change
        // tracker and returns the number of rows changed. Orders already on this process are
        // excluded, so they are neither rewritten nor counted.
        return await db.SalesOrders
            .Where(so => so.OrderProcessId != orderProcessId)
            .ExecuteUpdateAsync(s => s.SetProperty(so => so.OrderProcessId, orderProcessId)
                .SetProperty(so => so.UpdatedBy, updatedBy).SetProperty(so => so.UpdatedDateTime, now), cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> SetDefaultFulfillableOrderProcessAsync(Guid? orderProcessId, string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        var settings = await db.AppSettings.FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (settings is null) return TransitionErrors.AppSettingsNotFound;
        // A null id is allowed and clears the default. Only a non-null id must name an existing
        // fulfillable process.
        if (orderProcessId.HasValue
            && !await db.FulfillableOrderProcesses.AnyAsync(p => p.Id == orderProcessId.Value, cancellationToken).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", $"Fulfillable order process {orderProcessId} not found.");

        // Unlike EnsureDefaultProcessesAsync, this overwrites any default an operator already
        // chose.
        settings.DefaultFulfillableOrderProcessId = orderProcessId;
        settings.UpdatedBy = updatedBy;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> FlipCycleCountsAsync(string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        var settings = await db.AppSettings.FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (settings is null) return TransitionErrors.AppSettingsNotFound;
#pragma warning disable CS0618 // transition-only settings
        // Only cycle counts move to the new app here. Order operations switch later, in
        // GoLiveAsync.
        settings.PerformCycleCountsFrom = TabletAppType.CynotiaFulfillment;
#pragma warning restore CS0618
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // The step is recorded only after the settings save. If recording fails, the flag stays
        // flipped and the step's errors are returned.
        return await UpdateStepProgressAsync(TransitionStep.FlipCycleCounts, updatedBy, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Puts the settings the transition changed back: cycle counts and order operations return to
    /// the old app.
    /// </summary>
    private async Task<ErrorOr<Success>> RevertTransitionSettingsAsync(CancellationToken cancellationToken)
    {
        var settings = await db.AppSettings.FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (settings is null) return TransitionErrors.AppSettingsNotFound;
#pragma warning disable CS0618 // transition-only settings
        // Restoring both flags undoes FlipCycleCountsAsync and the order-operations switch made by
        // GoLiveAsync.
        settings.PerformCycleCountsFrom = TabletAppType.WmsFusion;
        settings.PerformOrderOperationsFrom = TabletAppType.WmsFusion;
#pragma warning restore CS0618
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    #endregion

    #region Go-live

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> GoLiveAsync(string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null) return TransitionErrors.NoCurrentAttempt;
        if (attempt.Status == TransitionStatus.Live) return TransitionErrors.AttemptAlreadyLive;
        if (attempt.Status == TransitionStatus.Cancelling) return TransitionErrors.CancellationInProgress;

        // The preflight is recomputed from the database at this moment, so go-live needs every
        // check to pass now. Unmet messages are joined with single spaces into the error.
        var dashboard = await GetTransitionDashboardDataAsync(cancellationToken).ConfigureAwait(false);
        if (dashboard.IsError) return dashboard.Errors;
        if (!dashboard.Value.Preflight.AllPassed)
            return TransitionErrors.PreflightFailed(string.Join(" ", dashboard.Value.Preflight.UnmetConditions));

        // FirstAsync throws when no settings row exists, but GetTransitionDashboardDataAsync has
        // already returned an error in that case.
        var settings = await db.AppSettings.FirstAsync(cancellationToken).ConfigureAwait(false);
#pragma warning disable CS0618 // transition-only settings
        settings.PerformOrderOperationsFrom = TabletAppType.CynotiaFulfillment;
#pragma warning restore CS0618
        var now = DateTime.UtcNow;
        attempt.Status = TransitionStatus.Live;
        attempt.CurrentStep = TransitionStep.GoLive;
        // ??= keeps a go-live time the attempt already has, so only the first go-live is stamped.
        attempt.GoLiveUtc ??= now;
        attempt.UpdatedBy = updatedBy;
        attempt.UpdatedDateTime = now;
        // The settings switch and the attempt's new state are written in one SaveChangesAsync.
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> CancelAndRevertGoLiveAsync(string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null) return TransitionErrors.NoCurrentAttempt;
        if (attempt.Status != TransitionStatus.Live) return TransitionErrors.RevertNotValid;
        if (!attempt.GoLiveUtc.HasValue) return TransitionErrors.GoLiveTimestampMissing;

        // Partitions are reverted first. If that fails, the settings stay on the new app and the
        // attempt stays live. If the settings revert fails afterward, the partitions are already
        // reverted but the attempt is still marked live.
        var revert = await RevertAreaZoneMigrationAsync(attempt.Id, cancellationToken).ConfigureAwait(false);
        if (revert.IsError) return revert.Errors;
        var settings = await RevertTransitionSettingsAsync(cancellationToken).ConfigureAwait(false);
        if (settings.IsError) return settings.Errors;

        var now = DateTime.UtcNow;
        attempt.Status = TransitionStatus.RolledBack;
        attempt.RolledBackUtc = now;
        attempt.UpdatedBy = updatedBy;
        attempt.UpdatedDateTime = now;
        // The settings were already saved by RevertTransitionSettingsAsync, so this save records
        // only the attempt's rolled-back state.
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<TransitionDashboardData>> GetTransitionDashboardDataAsync(CancellationToken cancellationToken = default)
    {
        // Nothing is saved here. Settings are read without tracking.
        var settings = await db.AppSettings.AsNoTracking().FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (settings is null) return TransitionErrors.AppSettingsNotFound;
        var current = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        // Partitions are the legacy (area, zone) groups: taken from the attempt's baseline once the
        // locations have moved, from the locations before that.
        var currentId = current?.Id;
        var snapshots = db.LocationTransitionSnapshots.Where(s => s.OrderManagementTransitionAttemptId == currentId);
        var pairs = await snapshots.AnyAsync(cancellationToken).ConfigureAwait(false)
            ? await snapshots.Select(s => new { AreaId = s.OriginalAreaId, ZoneId = s.OriginalZoneId }).Distinct().ToListAsync(cancellationToken).ConfigureAwait(false)
            : await db.Locations.Select(l => new { l.AreaId, l.ZoneId }).Distinct().ToListAsync(cancellationToken).ConfigureAwait(false);
        var mappings = await db.AreaZoneMappings.AsNoTracking().ToListAsync(cancellationToken).ConfigureAwait(false);
        // Each distinct (area, zone) pair is one partition. A pair with no mapping row gives null,
        // which counts as unmapped below. For example, pairs (1,5), (1,6) and (2,5) with a mapping
        // only for (1,5) give 3 partitions, 1 mapped and 2 unmapped.
        var partitions = pairs.Select(p => mappings.FirstOrDefault(m => m.AreaId == p.AreaId && m.SourceZoneId == p.ZoneId)).ToList();

        // Both stay as queries and are embedded as subqueries in the counts below. Nothing runs
        // until each CountAsync. Users named DELETED_USER are left out of both user counts.
        var orderNumbers = db.SalesOrders.Select(so => so.OrderNumber);
        var activeUsers = db.Users.Where(u => u.UserName != "DELETED_USER");
#pragma warning disable CS0618 // transition-only settings
        // The awaits in this initializer run one after another, because a single DbContext does
        // not allow parallel queries. A user counts as missing assignments only with neither a
        // facility link nor a zone link; either one is enough.
        var data = new TransitionDashboardData
        {
            CurrentAttempt = current,
            AttemptHistory = await db.OrderManagementTransitionAttempts.AsNoTracking().OrderByDescending(a => a.CreatedDateTime).ToListAsync(cancellationToken).ConfigureAwait(false),
            PerformCycleCountsFrom = settings.PerformCycleCountsFrom,
            PerformOrderOperationsFrom = settings.PerformOrderOperationsFrom,
            DefaultFulfillableOrderProcessId = settings.DefaultFulfillableOrderProcessId,
            TotalAreas = await db.Areas.CountAsync(cancellationToken).ConfigureAwait(false),
            TotalPartitions = partitions.Count,
            PartitionsMappedToFacility = partitions.Count(m => m?.MappedEntityType == AreaMappedEntityType.Facility),
            PartitionsMappedToZone = partitions.Count(m => m?.MappedEntityType == AreaMappedEntityType.Zone),
            UnmappedPartitions = partitions.Count(m => m is null),
            TotalOrderHeaders = await db.OrderHeaders.CountAsync(cancellationToken).ConfigureAwait(false),
            OrderHeadersMatchedToSalesOrders = await db.OrderHeaders.CountAsync(h => orderNumbers.Contains(h.OrderNumber), cancellationToken).ConfigureAwait(false),
            TotalUsers = await activeUsers.CountAsync(cancellationToken).ConfigureAwait(false),
            UsersWithMissingAssignments = await activeUsers.CountAsync(u => !db.UserFacilities.Any(uf => uf.UserId == u.Id) && !db.UserZones.Any(uz => uz.UserId == u.Id), cancellationToken).ConfigureAwait(false),
            Facilities = await db.Facilities.AsNoTracking().OrderBy(f => f.Name).ToListAsync(cancellationToken).ConfigureAwait(false),
            Zones = await db.Zones.AsNoTracking().OrderBy(z => z.Name).ToListAsync(cancellationToken).ConfigureAwait(false),
            ZoneCategories = await db.ZoneCategories.AsNoTracking().ToListAsync(cancellationToken).ConfigureAwait(false),
            LocationsWithoutFacility = await db.Locations.CountAsync(l => l.FacilityId == null, cancellationToken).ConfigureAwait(false),
            PickTicketsWithoutFacility = await db.PickTickets.CountAsync(pt => pt.FacilityId == null, cancellationToken).ConfigureAwait(false),
        };
#pragma warning restore CS0618
        // This is computed after the initializer because it needs both counts. For example, 120
        // headers with 100 matched gives 20 unsynced. A header counts as matched when any sales
        // order has its order number.
        data.UnsyncedOrderHeaders = data.TotalOrderHeaders - data.OrderHeadersMatchedToSalesOrders;
        data.TotalZones = data.Zones.Count;
        // Zone totals come from the zone list already loaded, with no extra queries.
        data.ZonesWithoutFacility = data.Zones.Count(z => z.FacilityId == null);

        // p is the returned data's own Preflight object, so the flags and messages set through
        // Check end up in the result.
        var p = data.Preflight;
        var orphansSynced = data.CurrentAttempt?.OrphansSyncedUtc;
        Check(p.CycleCountsFlipped = data.PerformCycleCountsFrom == TabletAppType.CynotiaFulfillment, "Cycle counts have not been flipped.");
        Check(p.AllAreasMapped = data.UnmappedPartitions == 0, $"{data.UnmappedPartitions} area/zone partition(s) are not mapped.");
        Check(p.AllZonesMappedToFacility = data.ZonesWithoutFacility == 0, $"{data.ZonesWithoutFacility} zone(s) have no facility.");
        Check(p.AllLocationsHaveFacility = data.LocationsWithoutFacility == 0, $"{data.LocationsWithoutFacility} location(s) have no facility.");
        Check(p.AllUsersAssigned = data.UsersWithMissingAssignments == 0, $"{data.UsersWithMissingAssignments} user(s) have no facility or zone assignment.");
        // With no current attempt, or no orphan sync time, this check fails. Otherwise the sync
        // must be no older than _orphanSyncFreshnessHours; if that were 24, a sync 25 hours ago
        // would fail.
        Check(p.OrphanSyncRecent = orphansSynced.HasValue && orphansSynced.Value >= DateTime.UtcNow.AddHours(-_orphanSyncFreshnessHours), $"Orphan sync has not run in the last {_orphanSyncFreshnessHours} hours.");
        Check(p.AllPickTicketsHaveFacility = data.PickTicketsWithoutFacility == 0, $"{data.PickTicketsWithoutFacility} pick ticket(s) have no facility.");
        return data;

        // Each flag is already assigned inside the argument expression. Check only adds the
        // message when that flag is false.
        void Check(bool passed, string unmet)
        {
            if (!passed) p.UnmetConditions.Add(unmet);
        }
    }

    #endregion

    #region Zones, locations and pick tickets

    /// <inheritdoc />
    public async Task<ErrorOr<List<ZoneMappingItem>>> GetZoneMappingsAsync(CancellationToken cancellationToken = default)
    {
        var zones = await db.Zones.AsNoTracking().Include(z => z.Facility).OrderBy(z => z.Name)
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        // Rows are grouped by (zone, facility), so one zone can have several rows, one per
        // facility of its locations, including a null facility.
        var locCounts = await db.Locations.AsNoTracking().Where(l => l.ZoneId != null)
            .GroupBy(l => new { l.ZoneId, l.FacilityId })
            .Select(g => new { g.Key.ZoneId, g.Key.FacilityId, Count = g.Count() })
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        // Putaway counts follow the separate PutawayZoneId link, so a location can be counted
        // under one zone here and under another zone above.
        var putawayCounts = await db.Locations.AsNoTracking().Where(l => l.PutawayZoneId != null)
            .GroupBy(l => new { l.PutawayZoneId, l.FacilityId })
            .Select(g => new { ZoneId = g.Key.PutawayZoneId, g.Key.FacilityId, Count = g.Count() })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        // This runs in memory. A zone with no locations gets counts of 0 and empty lists.
        // CurrentFacilityName is null when the zone has no facility; the ! only silences the
        // compiler warning.
        return zones.Select(z => new ZoneMappingItem
        {
            ZoneId = z.Id,
            ZoneName = z.Name,
            CurrentFacilityId = z.FacilityId,
            CurrentFacilityName = z.Facility?.Name!,
            LocationCount = locCounts.Where(c => c.ZoneId == z.Id).Sum(c => c.Count),
            LocationFacilityCounts = locCounts.Where(c => c.ZoneId == z.Id).Select(c => new LocationFacilityCount { FacilityId = c.FacilityId, Count = c.Count }).ToList(),
            PutawayLocationCount = putawayCounts.Where(c => c.ZoneId == z.Id).Sum(c => c.Count),
            PutawayLocationFacilityCounts = putawayCounts.Where(c => c.ZoneId == z.Id).Select(c => new LocationFacilityCount { FacilityId = c.FacilityId, Count = c.Count }).ToList(),
        }).ToList();
    }

    /// <inheritdoc />
    public async Task<ErrorOr<ZoneMappingApplyResult>> MapZoneToFacilityAsync(int zoneId, Guid facilityId,
        bool overrideLocationFacility, string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        var zone = await db.Zones.FirstOrDefaultAsync(z => z.Id == zoneId, cancellationToken).ConfigureAwait(false);
        if (zone is null) return Error.NotFound("General.NotFound", $"Zone {zoneId} not found.");
        if (!await db.Facilities.AnyAsync(f => f.Id == facilityId, cancellationToken).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", $"Facility {facilityId} not found.");

        zone.FacilityId = facilityId;
        zone.UpdatedBy = updatedBy;
        // The zone's new facility is saved before the set-based updates below, so if one of them
        // fails, the zone stays remapped.
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        // Locations without a facility always follow the zone; ones on another facility only when
        // overriding.
        var result = new ZoneMappingApplyResult
        {
            LocationsUpdated = await db.Locations
                .Where(l => l.ZoneId == zoneId && (l.FacilityId == null || (overrideLocationFacility && l.FacilityId != facilityId)))
                .ExecuteUpdateAsync(s => s.SetProperty(l => l.FacilityId, facilityId), cancellationToken).ConfigureAwait(false),
            PutawayLocationsUpdated = await db.Locations
                .Where(l => l.PutawayZoneId == zoneId && (l.FacilityId == null || (overrideLocationFacility && l.FacilityId != facilityId)))
                .ExecuteUpdateAsync(s => s.SetProperty(l => l.FacilityId, facilityId), cancellationToken).ConfigureAwait(false),
        };
        // A location whose ZoneId and PutawayZoneId are both this zone and that had no facility is
        // updated by the first statement only. Afterward its FacilityId equals facilityId, so the
        // second statement no longer matches it and it is counted once.
        return result;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<int>> AssignFacilityToUnmappedLocationsAsync(Guid facilityId, string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        if (!await db.Facilities.AnyAsync(f => f.Id == facilityId, cancellationToken).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", $"Facility {facilityId} not found.");
        // Every location without a facility gets this one, whatever its zone. The return is the
        // number updated, which is 0 when there are none.
        return await db.Locations.Where(l => l.FacilityId == null)
            .ExecuteUpdateAsync(s => s.SetProperty(l => l.FacilityId, facilityId), cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<int>> ApplyFacilityToAllPickTicketsAsync(Guid facilityId, string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        if (!await db.Facilities.AnyAsync(f => f.Id == facilityId, cancellationToken).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", $"Facility {facilityId} not found.");
        var now = DateTime.UtcNow;
        // Only pick tickets without a facility change. Tickets that already have one keep it, and
        // the count returned covers only the changed tickets.
        return await db.PickTickets.Where(pt => pt.FacilityId == null)
            .ExecuteUpdateAsync(s => s.SetProperty(pt => pt.FacilityId, facilityId)
                .SetProperty(pt => pt.UpdatedBy, updatedBy).SetProperty(pt => pt.UpdatedDateTime, now), cancellationToken).ConfigureAwait(false);
    }

    #endregion

    #region Area/zone partitions and user assignments

    /// <inheritdoc />
    public async Task<ErrorOr<SyncResult>> SyncAreaZonePartitionsAsync(string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null) return TransitionErrors.NoCurrentAttempt;
        // RunId is a new Guid in "N" format: 32 hex digits with no hyphens.
        var result = new SyncResult { RunId = Guid.NewGuid().ToString("N") };

        // The baseline is taken once per attempt, before any location moves, so a revert can restore it.
        await SnapshotLocationBaselineAsync(attempt.Id, cancellationToken).ConfigureAwait(false);
        var mappings = await db.AreaZoneMappings.AsNoTracking().ToListAsync(cancellationToken).ConfigureAwait(false);
        var state = await BuildPartitionSyncStateAsync(mappings, cancellationToken).ConfigureAwait(false);

        // Each mapping is one partition. Zone mappings go through ApplyPhysicalZoneTransferAsync
        // and every other kind through RelocateLocationsTransitionPartitionsAsync. A mapping
        // counts as created when at least one location moved, and as skipped otherwise.
        foreach (var mapping in mappings)
        {
            result.TotalProcessed++;
            var moved = mapping.MappedEntityType == AreaMappedEntityType.Zone
                ? await ApplyPhysicalZoneTransferAsync(attempt.Id, mapping, state.ZoneFacilityIds, cancellationToken).ConfigureAwait(false)
                : await RelocateLocationsTransitionPartitionsAsync(mapping, attempt.Id, cancellationToken).ConfigureAwait(false);
            if (moved > 0) result.Created++; else result.Skipped++;
        }

        // Users of a mapped area or legacy zone get the partition's facility and zone; stale links go.
        var expected = BuildExpectedUserAssignments(mappings, state);
        // Only pairs the user does not already hold are added, so a rerun adds no duplicate links.
        db.UserFacilities.AddRange(expected.FacilityPairs.Where(p => !state.HeldUserFacilities.Contains(p))
            .Select(p => new UserFacility { UserId = p.UserId, FacilityId = p.FacilityId, UpdatedBy = updatedBy }));
        db.UserZones.AddRange(expected.ZonePairs.Where(p => !state.HeldUserZones.Contains(p))
            .Select(p => new UserZone { UserId = p.UserId, ZoneId = p.ZoneId, UpdatedBy = updatedBy }));
        // The new links are saved before the partition users are locked for the attempt.
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        await LockPartitionUsersForTransitionAsync(attempt.Id, mappings, state, cancellationToken).ConfigureAwait(false);

        // The MapAreas step is recorded last. If that fails, the moves and links stay saved and
        // the step's errors are returned.
        var step = await UpdateStepProgressAsync(TransitionStep.MapAreas, updatedBy, cancellationToken).ConfigureAwait(false);
        if (step.IsError) return step.Errors;
        result.CompletedUtc = DateTime.UtcNow;
        result.Duration = result.CompletedUtc - result.StartedUtc;
        return result;
    }

    /// <summary>Ids of the locations snapshotted for the attempt in one original (area, zone) partition.</summary>
    private IQueryable<int> SnapshotPartitionLocationIds(Guid attemptId, int? areaId, int? zoneId)
        => db.LocationTransitionSnapshots
            .Where(s => s.OrderManagementTransitionAttemptId == attemptId && s.OriginalAreaId == areaId && s.OriginalZoneId == zoneId)
            .Select(s => s.LocationId);

    /// <summary>
    /// The (user, facility) and (user, zone) links the mappings call for: every user of a mapped
    /// area or legacy zone gets the mapping's facility (or its target zone's facility) and target zone.
    /// </summary>
    private static (HashSet<(int UserId, Guid FacilityId)> FacilityPairs, HashSet<(int UserId, int ZoneId)> ZonePairs,
        List<Guid> MappedFacilityIds, List<int> MappedZoneIds) BuildExpectedUserAssignments(
        IReadOnlyList<AreaZoneMapping> mappings, PartitionUserSyncState state)
    {
        var facilityPairs = new HashSet<(int, Guid)>();
        var zonePairs = new HashSet<(int, int)>();
        var facilityIds = new HashSet<Guid>();
        var zoneIds = new HashSet<int>();
        foreach (var m in mappings)
        {
            // A mapping's users are those of its area plus those of its legacy source zone,
            // without repeats. A null id, or an id with no users, adds none. For example, area
            // users {1,2} and zone users {2,3} give {1,2,3}.
            var users = (m.AreaId is int a ? state.UsersByArea.GetValueOrDefault(a) ?? [] : [])
                .Concat(m.SourceZoneId is int z ? state.UsersByLegacyZone.GetValueOrDefault(z) ?? [] : []).Distinct().ToList();
            // Facility mappings use their own FacilityId. Other mappings use the target zone's
            // facility, which is null when there is no target zone or the zone has no facility in
            // the map.
            var facilityId = m.MappedEntityType == AreaMappedEntityType.Facility ? m.FacilityId
                : m.TargetZoneId is int t ? state.ZoneFacilityIds.GetValueOrDefault(t) : null;
            // The hash sets drop a pair that several mappings would give the same user.
            if (facilityId is Guid f) { facilityIds.Add(f); foreach (var u in users) facilityPairs.Add((u, f)); }
            // Only Zone mappings add zone links. A Facility mapping gives facility links alone.
            if (m.MappedEntityType == AreaMappedEntityType.Zone && m.TargetZoneId is int tz) { zoneIds.Add(tz); foreach (var u in users) zonePairs.Add((u, tz)); }
        }
        // SyncAreaZonePartitionsAsync uses only the two pair sets; the id lists are returned
        // alongside them.
        return (facilityPairs, zonePairs, facilityIds.ToList(), zoneIds.ToList());
    }

    #endregion

    #region Order headers to sales orders

    /// <inheritdoc />
    public Task<ErrorOr<SyncResult>> SyncOrderHeadersToSalesOrdersAsync(string updatedBy, Guid? defaultOrderProcessId = null,
        Guid? defaultFacilityId = null, CancellationToken cancellationToken = default)
        => SyncOrderHeadersToSalesOrdersAsync(updatedBy, defaultOrderProcessId, defaultFacilityId, null, null, cancellationToken);

    /// <inheritdoc />
    public Task<ErrorOr<SyncResult>> SyncOrderHeadersToSalesOrdersAsync(string updatedBy, Guid? defaultOrderProcessId,
        Guid? defaultFacilityId, DateTime? cutoffUtc, AppSettings? preloadedSettings = null, CancellationToken cancellationToken = default)
        => SyncOrderHeadersCoreAsync(updatedBy, defaultOrderProcessId, defaultFacilityId, cutoffUtc, preloadedSettings, unsyncedOnly: false, cancellationToken);

    /// <inheritdoc />
    public Task<ErrorOr<SyncResult>> SyncUnsyncedOrderHeadersAsync(string updatedBy, Guid? defaultOrderProcessId = null,
        Guid? defaultFacilityId = null, CancellationToken cancellationToken = default)
        => SyncOrderHeadersCoreAsync(updatedBy, defaultOrderProcessId, defaultFacilityId, null, null, unsyncedOnly: true, cancellationToken);

    /// <summary>
    /// Reconciles each legacy order header (up to the cutoff; only those without a sales order of the
    /// same number when unsyncedOnly) into its sales order, pick ticket and, with pack activity, its
    /// consolidation and fulfillment (ProcessSingleOrderHeaderAsync), then publishes the state
    /// changes. A full run also removes sales orders whose header is gone and stamps the orphan sync
    /// on the current attempt.
    /// </summary>
    private async Task<ErrorOr<SyncResult>> SyncOrderHeadersCoreAsync(string updatedBy, Guid? defaultOrderProcessId,
        Guid? defaultFacilityId, DateTime? cutoffUtc, AppSettings? preloadedSettings, bool unsyncedOnly, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        // A caller that already holds the settings can pass them in to skip this read.
        var settings = preloadedSettings ?? await db.AppSettings.AsNoTracking().FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (settings is null) return TransitionErrors.AppSettingsNotFound;
        // An explicit process id takes precedence over the settings default. Both may be null, in
        // which case null is passed on.
        var processId = defaultOrderProcessId ?? settings.DefaultFulfillableOrderProcessId;
        var result = new SyncResult { RunId = Guid.NewGuid().ToString("N"), UnsyncedOnly = unsyncedOnly };

        var synced = db.SalesOrders.Select(so => so.OrderNumber);
        // A null cutoff keeps every header. Otherwise only headers entered at or before the cutoff
        // are included.
        var headers = db.OrderHeaders.Where(h => cutoffUtc == null || h.DateTimeRecordEntered <= cutoffUtc);
        // synced is a subquery, so a header counts as synced as soon as any sales order has its
        // order number.
        if (unsyncedOnly) headers = headers.Where(h => !synced.Contains(h.OrderNumber));
        // Legacy batches become pick ticket batches, and the legacy lot and serial numbers lots and
        // serials, before the orders come in.
        var batchCache = await BuildBatchCacheAsync(headers, updatedBy, cancellationToken).ConfigureAwait(false);
        var lotSerialCache = await BuildLotSerialCacheAsync(headers, updatedBy, cancellationToken).ConfigureAwait(false)
            ?? new LotSerialCache(new Dictionary<string, int>(), new Dictionary<string, int>());
        // The caches are built once, before the loop, and every header shares them.
        var tagCache = await PreloadTagCacheAsync(cancellationToken).ConfigureAwait(false);
        var (bundlesByNumber, bundlesByItems) = await LoadBundleCacheAsync(cancellationToken).ConfigureAwait(false);
        var bundleCache = new BundleCache(bundlesByNumber, bundlesByItems);
        var batchProcessMap = await GetBatchOrderProcessMapAsync(cancellationToken).ConfigureAwait(false);
        var ptStateEvents = new List<PickTicketStateChangedEvent>();
        var ofStateEvents = new List<OrderFulfillmentStateChangedEvent>();

        // Only the ordered ids are loaded up front. Full header graphs are then loaded chunk by
        // chunk, which keeps each query and the data held at once bounded. For example, 2,500 ids
        // with a chunk size of 1,000 give chunks of 1,000, 1,000 and 500.
        var headerIds = await headers.OrderBy(h => h.Id).Select(h => h.Id).ToListAsync(cancellationToken).ConfigureAwait(false);
        foreach (var chunk in headerIds.Chunk(_orderHeaderChunkSize))
        {
            // AsSplitQuery sends one SQL query per included collection instead of a single wide
            // join, which would repeat header rows for every detail, pick and box combination.
            var loaded = await db.OrderHeaders.AsSplitQuery()
                .Include(h => h.OrderDetails).ThenInclude(d => d.OrderDetailPicks)
                .Include(h => h.OrderDetails).ThenInclude(d => d.OrderDetailLotSerials)
                .Include(h => h.OrderDetails).ThenInclude(d => d.ShippingBoxItems)
                .Include(h => h.OrderDetails).ThenInclude(d => d.ItemMaster)
                .Include(h => h.ShippingBoxes).ThenInclude(b => b.ShippingBoxItems)
                .Include(h => h.ShippingInfo).ThenInclude(i => i!.IntegrationStatus)
                .Where(h => chunk.Contains(h.Id)).OrderBy(h => h.Id)
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            foreach (var header in loaded)
            {
                result.TotalProcessed++;
                // Events are only collected here. They are published after every chunk has been
                // processed.
                var processed = await ProcessSingleOrderHeaderAsync(header, updatedBy, lotSerialCache, batchCache, tagCache, bundleCache, processId,
                    batchProcessMap, defaultFacilityId, ptStateEvents, ofStateEvents, cancellationToken).ConfigureAwait(false);
                // A failing header is recorded both as a failure, with the description of its
                // first error, and as unsynced. The run then moves on to the next header.
                if (processed.IsError)
                {
                    result.Errored++;
                    result.FailedOrders.Add(new FailedOrderSync { OrderHeaderId = header.Id, OrderNumber = header.OrderNumber, Reason = processed.FirstError.Description });
                    result.UnsyncedOrders.Add(new UnsyncedOrderHeader { OrderHeaderId = header.Id, OrderNumber = header.OrderNumber });
                    continue;
                }
                // true counts as created or updated, and false as skipped.
                if (processed.Value) result.Created++; else result.Skipped++;
            }
            // This is logged once per chunk, with totals that accumulate across chunks.
            logger.LogInformation("TRANSITION SYNC {RunId}: {Processed} header(s) processed, {Created} created or updated.", result.RunId, result.TotalProcessed, result.Created);
        }
        // Pick ticket events are published before fulfillment events. If a publish throws, the
        // events after it are not published and no result is returned.
        foreach (var e in ptStateEvents) await publisher.Publish(e, cancellationToken).ConfigureAwait(false);
        foreach (var e in ofStateEvents) await publisher.Publish(e, cancellationToken).ConfigureAwait(false);

        // Only a full run removes orphan sales orders and records the SyncOrphans step. An
        // unsynced-only run does neither.
        if (!unsyncedOnly)
        {
            await CleanupOrphanSalesOrdersAsync(result, cancellationToken).ConfigureAwait(false);
            // The step is recorded only when there is a current attempt, so a full run outside an
            // attempt still succeeds.
            if (await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false) is not null)
            {
                var step = await UpdateStepProgressAsync(TransitionStep.SyncOrphans, updatedBy, cancellationToken).ConfigureAwait(false);
                if (step.IsError) return step.Errors;
            }
        }
        result.CompletedUtc = DateTime.UtcNow;
        result.Duration = result.CompletedUtc - result.StartedUtc;
        return result;
    }

    #endregion

    #region Items, bundles and kits

    /// <inheritdoc />
    public Task<ErrorOr<SyncResult>> SyncItemInfoAsync(string updatedBy, CancellationToken cancellationToken = default)
        => SyncItemInfoAsync(updatedBy, null, cancellationToken);

    /// <inheritdoc />
    /// <remarks>
    /// The legacy item information and the new items share the ItemMaster rows here, so there is
    /// nothing to copy: every item up to the cutoff is counted and reported as skipped.
    /// </remarks>
    public async Task<ErrorOr<SyncResult>> SyncItemInfoAsync(string updatedBy, DateTime? cutoffUtc, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        // Items updated after the cutoff are left out. With no cutoff, every item is counted.
        var count = await db.ItemMasters.CountAsync(i => cutoffUtc == null || i.UpdatedDateTime <= cutoffUtc, cancellationToken).ConfigureAwait(false);
        return new SyncResult { RunId = Guid.NewGuid().ToString("N"), TotalProcessed = count, Skipped = count, CompletedUtc = DateTime.UtcNow };
    }

    /// <inheritdoc />
    public Task<ErrorOr<SyncResult>> SyncItemBundlesAsync(string updatedBy, CancellationToken cancellationToken = default)
        => MigrateAllKits(updatedBy, cancellationToken);

    /// <summary>
    /// Gives one legacy kit's item (its bundle-parent variant first) an active, facility-independent
    /// BOM of the kit's items. Returns true when created, false when the item already has one; an
    /// error when the item or its components are missing.
    /// </summary>
    private static ErrorOr<bool> MigrateKitHeader(KitHeader kit, IReadOnlyDictionary<string, ItemMaster> itemMasterByNumber,
        IReadOnlyDictionary<int, bool> phantomByItemId, IReadOnlySet<int> activeBomComponentIds, string updatedBy)
    {
        var kitNumber = kit.KitNumber?.Trim() ?? string.Empty;
        // For kit " K1 ", the trimmed number K1 is tried first with _bundleParentSuffix appended,
        // then on its own.
        var parent = itemMasterByNumber.GetValueOrDefault(kitNumber + _bundleParentSuffix) ?? itemMasterByNumber.GetValueOrDefault(kitNumber);
        if (parent is null) return Error.NotFound("General.NotFound", $"No item with number '{kitNumber}'.");
        // When the parent's id is in activeBomComponentIds, nothing changes and false is returned.
        if (activeBomComponentIds.Contains(parent.Id)) return false;
        // Lines with no item or a non-positive quantity are dropped, and repeated items are merged
        // by summing. For example, (item 7, 2), (item 7, 3) and (item 9, 0) give one component:
        // item 7 with quantity 5.
        var items = kit.Items.Where(i => i.ItemMasterId.HasValue && i.Quantity > 0).GroupBy(i => i.ItemMasterId!.Value).ToList();
        if (items.Count == 0) return Error.Validation("General.Validation", "The kit has no items.");

        // The BOM starts at version 1, active from now, producing one unit with a yield of 1.
        var version = new ItemBomVersion { VersionNumber = 1, EffectiveFromUtc = DateTime.UtcNow, Status = ItemBomVersionStatus.Active, OutputQuantity = 1, Yield = 1m, Notes = string.Empty };
        var sequence = 1;
        foreach (var g in items)
            version.Components.Add(new ItemBomComponent { Sequence = sequence++, ItemMasterId = g.Key, Quantity = g.Sum(i => i.Quantity), IsPhantom = phantomByItemId.GetValueOrDefault(g.Key) });
        var bom = new ItemBom { IsActive = true, UpdatedBy = updatedBy };
        bom.Versions.Add(version);
        parent.ItemBoms.Add(bom);
        // The case-insensitive suffix check makes a parent found with the suffix a Bundle and one
        // found by plain number a Kit, unless its own number already ends in the suffix.
        parent.FulfillmentType = parent.ItemNumber.EndsWith(_bundleParentSuffix, StringComparison.OrdinalIgnoreCase) ? FulfillmentType.Bundle : FulfillmentType.Kit;
        parent.UpdatedBy = updatedBy;
        // Nothing is saved here. The new BOM and the parent's changes wait for a SaveChangesAsync
        // on the context that tracks the parent.
        return true;
    }

    /// <inheritdoc />
    public Task<ErrorOr<SyncResult>> ConvertItemsToKitsAsync(IReadOnlyList<KitConversionInput> conversions, string updatedBy, CancellationToken cancellationToken = default)
        => ConvertItemsToFulfillmentTypeAsync(conversions, FulfillmentType.Kit, updatedBy, cancellationToken);

    /// <summary>
    /// Gives each named item an active, facility-independent BOM of the given components and the
    /// given fulfillment type. Items that already have one are skipped; unknown items or components
    /// are errors for that item only.
    /// </summary>
    private async Task<ErrorOr<SyncResult>> ConvertItemsToFulfillmentTypeAsync(IReadOnlyList<KitConversionInput> conversions,
        FulfillmentType type, string updatedBy, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        var result = new SyncResult { RunId = Guid.NewGuid().ToString("N") };
        // One query covers every parent and component number across all conversions.
        var numbers = conversions.SelectMany(c => c.Components.Select(x => x.ItemNumber).Append(c.ItemNumber)).Distinct().ToList();
        // Keys compare case-insensitively, so "abc" and "ABC" find the same item. Two items whose
        // numbers differ only in case make ToDictionaryAsync throw on the duplicate key.
        var items = await db.ItemMasters.Include(i => i.ItemBoms).Where(i => numbers.Contains(i.ItemNumber))
            .ToDictionaryAsync(i => i.ItemNumber, StringComparer.OrdinalIgnoreCase, cancellationToken).ConfigureAwait(false);
        foreach (var c in conversions)
        {
            result.TotalProcessed++;
            if (!items.TryGetValue(c.ItemNumber, out var item)) { result.Errored++; result.Errors.Add($"{c.ItemNumber}: item not found."); continue; }
            // An item with an active BOM and no facility is left unchanged and counted as skipped.
            if (item.ItemBoms.Any(b => b.IsActive && b.FacilityId == null)) { result.Skipped++; continue; }
            var missing = c.Components.Where(x => !items.ContainsKey(x.ItemNumber)).Select(x => x.ItemNumber).ToList();
            // An empty component list and unknown components are both errors for this item only;
            // the loop continues with the next item.
            if (c.Components.Count == 0 || missing.Count > 0)
            {
                result.Errored++;
                result.Errors.Add($"{c.ItemNumber}: " + (missing.Count > 0 ? $"component(s) not found: {string.Join(", ", missing)}." : "no components."));
                continue;
            }
            var version = new ItemBomVersion { VersionNumber = 1, EffectiveFromUtc = DateTime.UtcNow, Status = ItemBomVersionStatus.Active, OutputQuantity = 1, Yield = 1m, Notes = string.Empty };
            var sequence = 1;
            // Unlike MigrateKitHeader, components are not merged, so a number listed twice becomes
            // two components. A null scrap factor becomes 0.
            foreach (var x in c.Components)
                version.Components.Add(new ItemBomComponent { Sequence = sequence++, ItemMasterId = items[x.ItemNumber].Id, Quantity = x.Quantity, ScrapFactor = x.ScrapFactor ?? 0m, IsOptional = x.IsOptional });
            var bom = new ItemBom { IsActive = true, UpdatedBy = updatedBy };
            bom.Versions.Add(version);
            item.ItemBoms.Add(bom);
            // MakeBuyPolicy changes only when the input supplies one.
            item.FulfillmentType = type;
            if (c.MakeBuyPolicy.HasValue) item.MakeBuyPolicy = c.MakeBuyPolicy.Value;
            item.UpdatedBy = updatedBy;
            result.Created++;
        }
        // One save covers every converted item after all inputs are processed. If it throws, none
        // of the conversions are written.
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        result.CompletedUtc = DateTime.UtcNow;
        return result;
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<BundleSuggestion>> GetBundleSuggestionsAsync(CancellationToken cancellationToken = default) => SuggestBundlesAsync(cancellationToken);

    #endregion

    #region Cancellation cleanup

    // The cancellation cleanup (.cs) calls the batch cleanup of
    // OrderManagementTransitionService.ClearPickTicketBatches.cs by this name.
    private Task DeleteOrphanPickTicketBatchesAsync(CancellationToken cancellationToken) => ClearPickTicketBatchesAsync(cancellationToken);

    /// <summary>Removes the bundle items the transition generated (BUND-AUTO-###) and their BOMs.</summary>
    private async Task RevertItemBundleMigrationAsync(CancellationToken cancellationToken)
    {
        // Generated bundle items are found by the BUND-AUTO- prefix, with their BOMs, versions and
        // components loaded so that the whole graph can be removed in one save.
        var items = await db.ItemMasters.Include(i => i.ItemBoms).ThenInclude(b => b.Versions).ThenInclude(v => v.Components)
            .Where(i => i.ItemNumber.StartsWith("BUND-AUTO-")).ToListAsync(cancellationToken).ConfigureAwait(false);
        db.RemoveRange(items.SelectMany(i => i.ItemBoms).SelectMany(b => b.Versions).SelectMany(v => v.Components));
        db.RemoveRange(items.SelectMany(i => i.ItemBoms).SelectMany(b => b.Versions));
        db.RemoveRange(items.SelectMany(i => i.ItemBoms));
        db.ItemMasters.RemoveRange(items);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Kit items converted from legacy kits return to plain items: their BOMs go.</summary>
    private async Task RevertKitConversionMigrationAsync(CancellationToken cancellationToken)
    {
        // Each trimmed kit number is matched both on its own and with _bundleParentSuffix
        // appended, which covers either parent MigrateKitHeader may have chosen.
        var kitNumbers = (await db.Kits.Where(k => k.KitNumber != null).Select(k => k.KitNumber!.Trim()).ToListAsync(cancellationToken).ConfigureAwait(false))
            .SelectMany(n => new[] { n, n + _bundleParentSuffix }).ToList();
        // Every BOM of these items is loaded and removed below, whether or not MigrateKitHeader
        // created it.
        var boms = await db.ItemBoms.Include(b => b.Versions).ThenInclude(v => v.Components).Include(b => b.ItemMaster)
            .Where(b => kitNumbers.Contains(b.ItemMaster.ItemNumber)).ToListAsync(cancellationToken).ConfigureAwait(false);
        // The items themselves are kept and set to FulfillmentType.Item, whatever type they had
        // before.
        foreach (var item in boms.Select(b => b.ItemMaster).Distinct()) item.FulfillmentType = FulfillmentType.Item;
        db.RemoveRange(boms.SelectMany(b => b.Versions).SelectMany(v => v.Components));
        db.RemoveRange(boms.SelectMany(b => b.Versions));
        db.ItemBoms.RemoveRange(boms);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    private Task RevertShippingPackageTemplateMigrationAsync(CancellationToken cancellationToken)
        => DeleteShippingPackageTemplatesForBoxConfigsAsync(cancellationToken);

    #endregion

    #region Bundle conversion helpers (ConvertItemsToBundlesAsync)

    /// <summary>
    /// Numbers are trimmed before the lookup. On the first unknown item, self-reference or
    /// non-positive quantity, buildError is set and an empty list is returned, so callers must
    /// check buildError rather than the list. Null or empty input gives the error "no components.".
    /// </summary>
    private static IReadOnlyList<ConvertItemToBundleComponent> BuildDraftComponents(List<BomConversionComponentInput>? components, int parentId,
        Dictionary<string, (int Id, FulfillmentType FulfillmentType)> itemInfo, out string? buildError)
    {
        buildError = null;
        var list = new List<ConvertItemToBundleComponent>();
        foreach (var c in components ?? [])
        {
            var number = c.ItemNumber?.Trim() ?? string.Empty;
            if (!itemInfo.TryGetValue(number, out var info)) { buildError = $"component {number} not found."; return []; }
            if (info.Id == parentId) { buildError = "an item can't be its own component."; return []; }
            if (c.Quantity <= 0) { buildError = $"component {number} needs a positive quantity."; return []; }
            list.Add(new ConvertItemToBundleComponent { ItemNumber = number, Quantity = c.Quantity });
        }
        if (list.Count == 0) buildError = "no components.";
        return list;
    }

    /// <summary>
    /// Returns the new BOM version's id from the conversion service, or that service's errors
    /// unchanged.
    /// </summary>
    private async Task<ErrorOr<Guid?>> ConvertItemToBundleAsync(int itemMasterId, FulfillmentType fulfillmentType,
        IReadOnlyList<ConvertItemToBundleComponent> components, string updatedBy, CancellationToken cancellationToken)
    {
        var converted = await itemBundleConversionService.ConvertToBundleAsync(
            new ConvertItemToBundle { ItemMasterId = itemMasterId, Components = components }, updatedBy, cancellationToken).ConfigureAwait(false);
        if (converted.IsError) return converted.Errors;
        return converted.Value.ItemBomVersionId;
    }

    /// <summary>
    /// result.DryRun is passed through to the order-line update. A failure is added to
    /// result.Errors and is not returned, so the caller carries on.
    /// </summary>
    private async Task ResnapshotOrderLinesToBundleAsync(int itemMasterId, string itemNumber, Guid? bomVersionId, string updatedBy,
        BundleConversionResult result, CancellationToken cancellationToken)
    {
        var snap = await itemBundleConversionService.ApplyBundleSnapshotToOrderLinesAsync(itemMasterId, bomVersionId, updatedBy, result.DryRun, cancellationToken).ConfigureAwait(false);
        if (snap.IsError) { result.Errors.Add($"{itemNumber}: order lines not re-snapshotted - {snap.FirstError.Description}"); return; }
        // Counts, skipped lines and pick tickets to rebuild accumulate on the shared result across
        // items.
        result.OrderLinesUpdated += snap.Value.OrderLinesUpdated;
        result.SkippedOrderLines.AddRange(snap.Value.SkippedOrderLines.Select(s => new BundleConversionSkippedOrderLine { OrderNumber = s.OrderNumber, LineNumber = s.LineNumber, ItemNumber = s.ItemNumber, Reason = s.Reason }));
        result.PickTicketsToRebuild.AddRange(snap.Value.PickTicketsToRebuild.Select(p => new BundleConversionPickTicket { PickTicketId = p.PickTicketId, OrderId = p.OrderId, PickTicketNumber = p.PickTicketNumber, OrderNumber = p.OrderNumber }));
    }

    #endregion

    /// <summary>Legacy batch status to the pick ticket batch status of the same meaning.</summary>
    private static PickTicketBatchStatus MapBatchStatus(BatchStatus status) => status switch
    {
        BatchStatus.InProcess => PickTicketBatchStatus.InProgress,
        BatchStatus.Closed => PickTicketBatchStatus.Complete,
        BatchStatus.Hold => PickTicketBatchStatus.OnHold,
        _ => PickTicketBatchStatus.Available,
    };

    // The save timeout of the auto-bundle pass (.Methods); no piece gives its value.
    private const int _DB_SAVE_CHANGES_TIMEOUT_SECONDS = 300;

    // BuildLotSerialCacheAsync (OrderManagementTransitionService.BuildLotSerialCache.cs) calls the
    // lot/serial get-or-create of OrderManagementTransitionService.GetOrCreateLotsAndSerials.cs by
    // these names.
    private Task<IReadOnlyDictionary<string, int>> EnsureLotsAsync(List<string> lotNumbers, string updatedBy, CancellationToken cancellationToken) => GetOrCreateLotsAsync(lotNumbers, updatedBy, cancellationToken);
    private Task<IReadOnlyDictionary<string, int>> EnsureSerialsAsync(List<string> serialNumbers, string updatedBy, CancellationToken cancellationToken) => GetOrCreateSerialsAsync(serialNumbers, updatedBy, cancellationToken);

    /// <summary>
    /// Tries "Migrated: X" first, then "Migrated: X (2)", "(3)" and so on, until the name is not in
    /// existingNames. The chosen name is not added to the set, so a caller naming several groups
    /// must add each one itself.
    /// </summary>
    private static string BuildMigratedUserGroupName(string legacyName, ISet<string> existingNames)
    {
        var name = $"Migrated: {legacyName}";
        for (var n = 2; existingNames.Contains(name); n++) name = $"Migrated: {legacyName} ({n})";
        return name;
    }
}
