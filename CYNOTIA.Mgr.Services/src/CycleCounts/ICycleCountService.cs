using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.CycleCounts.Models;

namespace CYNOTIA.Mgr.Services.CycleCounts;

/// <summary>
/// Cycle count tasks, performed counts, recounts, cancels and bulk creation. Counting and applying
/// call into host triggers through two callbacks, one legacy and one new; both are passed on every
/// such call.
/// </summary>
public interface ICycleCountService
{
    /// <summary>
    /// Gets all cycle count performed that have no parent tasks.
    /// </summary>
    Task<IEnumerable<CycleCountPerformed>> GetAllFirstCountsAsync();

    /// <summary>
    /// Gets all cycle count performed that have no parent task,<br/>
    /// as well as those with a parent task.
    /// </summary>
    /// <param name="id">Id of the CycleCountPerformed to search.</param>
    Task<IEnumerable<CycleCountPerformed>> GetFirstCountAndChildCountsAsync(int id);

    /// <summary>
    /// Gets all cycle count performed for a location and item.
    /// </summary>
    /// <param name="locationId">Id of the Location to search.</param>
    /// <param name="itemId">Id of the Item to search.</param>
    Task<IEnumerable<CycleCountLot>> GetExistingCycleCountLotsAsync(int locationId, int itemId);

    /// <summary>
    /// Gets all cycle count tasks.
    /// </summary>
    Task<IEnumerable<CycleCountTask>> GetAllTasksAsync();

    /// <summary>
    /// Gets all cycle count tasks assigned to the user and/or device.
    /// </summary>
    /// <param name="userId">Id of the user to search.</param>
    /// <param name="deviceId">Id of the device to search.</param>
    Task<ErrorOr<IEnumerable<AssignedCycleCountTask>>> GetAssignedTasksAsync(int userId, int deviceId);

    /// <summary>
    /// Gets information for available tasks, based off the configured use.
    /// </summary>
    /// <param name="userId">Id of the user.</param>
    Task<ErrorOr<AvailableCycleCountTaskInfo>> GetInfoForAvailableTasksAsync(int userId);

    /// <summary>
    /// Gets all cycle count tasks that are available for a user.
    /// </summary>
    /// <param name="userId">Id of the user.</param>
    Task<ErrorOr<IEnumerable<AssignedCycleCountTask>>> GetAvailableTasksAsync(int userId);

    /// <summary>
    /// Assigns cycle count tasks to the user and device.
    /// </summary>
    /// <param name="userId">Id of the user.</param>
    /// <param name="deviceId">Id of the device.</param>
    /// <param name="taskIds">Collection of task ids.</param>
    Task<ErrorOr<int>> AssignTasksAsync(int userId, int deviceId, IEnumerable<int> taskIds);

    /// <summary>
    /// Assigns priority cycle count tasks to the user and device.
    /// </summary>
    /// <param name="userId">Id of the user.</param>
    /// <param name="deviceId">Id of the device.</param>
    Task<ErrorOr<int>> QuickAssignPriorityTasksAsync(int userId, int deviceId);

    /// <summary>
    /// Assigns recount cycle count tasks to the user and device.
    /// </summary>
    /// <param name="userId">Id of the user.</param>
    /// <param name="deviceId">Id of the device.</param>
    Task<ErrorOr<int>> QuickAssignRecountTasksAsync(int userId, int deviceId);

    /// <summary>
    /// Assigns cycle count tasks that are located within 2 aisles of the specified
    /// location to the user and device.
    /// </summary>
    /// <param name="userId">Id of the user.</param>
    /// <param name="deviceId">Id of the device.</param>
    /// <param name="locationName">Name of the location to verify.</param>
    Task<ErrorOr<int>> QuickAssignNearbyTasksAsync(int userId, int deviceId, string locationName);

    /// <summary>
    /// Verified the name of the location, and if successful,<br/>
    /// the location's lot(s), item, and trigger status.
    /// </summary>
    /// <param name="userId">Id of the user.</param>
    /// <param name="locationName">Name of the location to verify.</param>
    Task<ErrorOr<SpotCountLocation>> SpotCountLocationVerifyAsync(int userId, string locationName);

    /// <summary>
    /// Verifies the location has no existing <see cref="CycleCountTask"/>, creates an ad hoc
    /// <see cref="CycleCountTaskType.Spot"/> task at it, and completes it in the same
    /// operation — recording the counted <see cref="CycleCountPerformed"/> — so a gained lot can be
    /// counted without an algorithm-generated task. Mirrors
    /// <c>BulkCreateCycleCountTasksAsync</c>'s validation. v2_cynotia:
    /// <c>SpotCountSubPipeline.completeSpotCount</c> (R0195361 Pass 3 — R0102863).
    /// </summary>
    /// <param name="userId">The user performing the spot count.</param>
    /// <param name="deviceId">The device identifier.</param>
    /// <param name="data">The count, including the existing <see cref="SpotCountLocation.TaskTriggerId"/>.</param>
    /// <param name="legacyHostTrigger">Host-side legacy-side-effect trigger.</param>
    /// <param name="newHostTrigger">Host-side new-side-effect trigger (the Rx-aware default for new callers).</param>
    Task<ErrorOr<Success>> CompleteCycleCountAsync(int userId, int deviceId, PerformCycleCountModel data, Action<Abst.SystemTriggers.Legacy.CycleCountComplete> legacyHostTrigger, Action<Abst.SystemTriggers.InventoryCycleCountComplete> newHostTrigger);

    /// <summary>
    /// Applies counts to the inventory of the specified locations<br/>
    /// if the counts have not reached the tolerance.
    /// </summary>
    /// <param name="ids">Ids of the <see cref="CycleCountPerformed"/> to process.</param>
    /// <param name="updatedBy">The user applying the counts (drives audit + the new applyCounts step's
    /// inventory snapshots).</param>
    /// <param name="legacyHostTrigger">Host-side legacy-side-effect trigger.</param>
    /// <param name="newHostTrigger">Host-side new-side-effect trigger (the Rx-aware default).</param>
    Task<ErrorOr<CycleCountApplyResult>> ApplyCountsAsync(IEnumerable<int> ids, string updatedBy, Action<Abst.SystemTriggers.Legacy.CycleCountComplete> legacyHostTrigger, Action<Abst.SystemTriggers.InventoryCycleCountComplete> newHostTrigger);

    /// <summary>
    /// Applies counts to the inventory of the specified locations<br/>
    /// if the counts have not reached the tolerance.
    /// </summary>
    /// <param name="locationId">Id of the location to process.</param>
    /// <param name="updatedBy">The user applying the location counts.</param>
    /// <param name="legacyHostTrigger">Host-side legacy-side-effect trigger.</param>
    /// <param name="newHostTrigger">Host-side new-side-effect trigger (the Rx-aware default).</param>
    Task<ErrorOr<CycleCountApplyResult>> ApplyLocationCountsAsync(int locationId, string updatedBy, Action<Abst.SystemTriggers.Legacy.CycleCountComplete> legacyHostTrigger, Action<Abst.SystemTriggers.InventoryCycleCountComplete> newHostTrigger);

    /// <summary>
    /// Applies adjusted counts to the inventory of the specified locations.
    /// </summary>
    /// <param name="adjustments">Collection of adjustments.</param>
    /// <param name="updatedBy">The user applying the adjustments.</param>
    /// <param name="legacyHostTrigger">Host-side legacy-side-effect trigger.</param>
    /// <param name="newHostTrigger">Host-side new-side-effect trigger (the Rx-aware default).</param>
    Task<ErrorOr<Success>> ApplyAdjustedCountsAsync(IEnumerable<CycleCountAdjustment> adjustments, string updatedBy, Action<Abst.SystemTriggers.Legacy.CycleCountComplete> legacyHostTrigger, Action<Abst.SystemTriggers.InventoryCycleCountComplete> newHostTrigger);

    /// <summary>
    /// "Counts special handling." Resets the supplied counts to a fresh, uncounted state (clears
    /// each count's loaded <c>CountedQty</c> / outcome flags and counting / completing stamps) and
    /// re-enables each backing <see cref="CycleCountTask.AllowOperatorCounted"/> so a count clerk or
    /// scanner operator can recount, then restamps CCP/CCTask <c>UpdatedBy</c> + <c>UpdatedDate</c>.
    /// Intended for counts already resolved by an operator who should not assume the outcome was
    /// applied to inventory.
    /// </summary>
    /// <remarks>
    /// Has <b>nothing</b> to do with cycle count triggers — the algorithm-driven trigger flow stamps
    /// requirements onto <c>Location.TriggeredCycleCount</c> / <c>Lot.TriggeredCycleCount</c> with
    /// their own multi-host gating and these counts as out of scope. Recount of trigger requirements
    /// is not implemented in v2 either (sp_RecountTriggeredCounts is a no-op); recount here is the
    /// explicit counts-resolution re-enablement (object-pack v25 §Endpoints, services-migration
    /// §1.2.8–§1.2.10).
    /// </remarks>
    /// <param name="ids">Ids of the <see cref="CycleCountPerformed"/> to recount.</param>
    /// <param name="updatedBy">The user performing the recount (audit-stamps CCP and its CCTask).</param>
    Task<ErrorOr<Success>> RecountCountsAsync(IEnumerable<int> ids, string updatedBy);

    /// <summary>
    /// "Counts special handling." Same as <see cref="RecountCountsAsync"/>, scoped to every count
    /// at <paramref name="locationId"/> by joining through
    /// <c>CycleCountPerformed → CycleCountTask → TaskTrigger</c>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// v2_cynotia invokes this for location-targeted resource-pool CLEAR commands (the
    /// algorithm-emitter/clear intent verb-encodes the rxPoolResource kind — see the abstract class)
    /// backing the same <see cref="RecountCountsAsync"/> semantic. v1 CYNOTIA.Essentials had no
    /// location-only recount entry point, so the explicit method lands here to prevent the trigger
    /// pipeline's location-clear branch from being a silent no-op in figures runtime.
    /// </para>
    /// <para>
    /// Does NOT cascade to lot or inventory-record trigger requirements at the location; lot-only
    /// and inventory-only triggers must be cleared via their own pools. v1 has no
    /// <c>Location.TriggeredCycleCount</c> column; "this location is no longer required" is
    /// expressed by the absence of untriggered <see cref="CycleCountTask"/> rows
    /// (<c>GetInfoForAvailableTasksAsync.AreLocationTaskTriggersAvailable</c>) and the
    /// <see cref="CYNOTIA.Mgr.Dom.Entities.TaskTrigger"/> join chain.
    /// </para>
    /// </remarks>
    /// <param name="locationId">The location whose counts to recount.</param>
    /// <param name="updatedBy">The user performing the recount.</param>
    Task<ErrorOr<Success>> RecountLocationCountsAsync(int locationId, string updatedBy);

    /// <summary>
    /// "Counts special handling." Soft-deletes counts <i>and</i> their backing
    /// <see cref="CycleCountTask"/>s in one operation, detaching each task from its
    /// <see cref="TaskTrigger"/>. Soft-deleted counts cannot be recounted (they do not appear in
    /// <see cref="GetAllFirstCountsAsync"/> or <see cref="GetFirstCountAndChildCountsAsync"/>), so
    /// "cancel" is the destructive sibling of "recount" — used when a count was performed without
    /// adequate supervision and the assumed outcome must not be applied to inventory.
    /// </summary>
    /// <param name="ids">Ids of the <see cref="CycleCountPerformed"/> to cancel.</param>
    Task<ErrorOr<Success>> CancelCountsAsync(IEnumerable<int> ids);

    /// <summary>
    /// Location-targeted sibling of <see cref="CancelCountsAsync"/>; see
    /// <see cref="RecountLocationCountsAsync"/> for the cascade-scope caveat.
    /// </summary>
    /// <param name="locationId">The location whose counts to cancel.</param>
    Task<ErrorOr<Success>> CancelLocationCountsAsync(int locationId);

    /// <summary>
    /// Counts-special-handling "Add count — by picker" (v25 normative pattern, R0195361 Pass 4):
    /// accepts a picker-driven entry that has no backing <see cref="CycleCountTask"/> yet. Verifies
    /// the location has no existing task (returns <see cref="CountByPicker.LocationHasExistingTaskId"/>
    /// in the success payload when one exists, leaving no rows materialised), auto-creates a
    /// <see cref="CycleCountTask"/> locked to the picker (<c>AssignedToUserID</c>+<c>AssignedDeviceID</c>
    /// + <c>AllowedUsers</c>+<c>AssignedMethod</c>), then reuses the existing
    /// <c>CompleteCycleCountAsync</c> path through <see cref="PerformCycleCountModel.TaskId"/> so
    /// all triage (location / item matching), the optional "undirected" location-move sub-step,
    /// optional prep work, transaction history, and the existing
    /// <c>CycleCountComplete</c> multi-host trigger tail (v25 L3121–L3141 —
    /// <c>newTrigger = TriggerCell(HostLegacy, "CycleCountComplete", …)</c>,
    /// <c>oldTrigger = TriggerCell(HostLegacy, "InventoryCycleCountComplete", …)</c>) all apply
    /// unchanged. On a successful result, the user status is restored to
    /// <see cref="CYNOTIA.Cmn.Dom.Entities.Enums.UserStatuses.WaitingForWork"/> (v25 L3097).
    /// </summary>
    /// <param name="data">Picker-driven count input. Must carry exactly one of
    /// <see cref="CountByPicker.LocationId"/> or <see cref="CountByPicker.LocationName"/> (XOR
    /// validation per the <c>AddOrUpdateAlgorithmProcess</c> exemplar), an
    /// <see cref="CountByPicker.AssignedToUserId"/>, an <see cref="CountByPicker.AssignedDeviceId"/>,
    /// and an <see cref="CountByPicker.ItemQuantity"/> (and a
    /// <see cref="CountByPicker.TotalQuantity"/> when the item is serialised).</param>
    /// <returns>The new <see cref="CycleCountTask"/>'s id (matches the linked
    /// <see cref="CycleCountPerformed.CycleCountTaskId"/>), or a
    /// <see cref="CYNOTIA.Mgr.Services.CycleCounts.Errors.CycleCountError.LocationHasExistingTask"/>
    /// error keyed on the existing
    /// <see cref="CountByPicker.LocationHasExistingTaskId"/> (v25 L3082–L3093 — surfaced as
    /// continueProcess = false on v2_cynotia; here as an explicit ErrorOr error so the caller
    /// can branch).</returns>
    Task<ErrorOr<int>> CountByPickerAsync(CountByPicker data);

    /// <summary>
    /// Explicit bulk cycle-count task creator — the v25 normative pattern (R0195361 Pass 4,
    /// <c>createBulkCycleCountTasks</c> at v25 L1599). Honours the three-way
    /// <see cref="CYNOTIA.Mgr.Services.CycleCounts.Enums.BulkCreateCycleCountTasksType"/> discriminator
    /// (Item / Location / Inventory), each with its own non-Rx selector and a uniform
    /// <see cref="BulkCreateCycleCountTasks.ExcludePicking"/> trailing predicate
    /// (Pass 4 lifted from the legacy stored-proc trailing clauses at
    /// v25 L1678 / L1700 / L1733). No CCTT-tag filter on any path
    /// (v25 L1948 — explicit bulk creation ignores CCTT tags).
    /// </summary>
    /// <param name="data">Bulk-create request: discriminator + per-type selector + the
    /// uniform exclude-picking guard.</param>
    /// <returns>The number of <see cref="CycleCountTask"/> rows created. Zero when no eligible
    /// candidates exist; an <see cref="ErrorOr{Int32}"/> error when discriminator-specific
    /// validation fails (locationId / lotId / itemId / cctId required for the matching type).</returns>
    Task<ErrorOr<int>> BulkCreateTasksAsync(BulkCreateCycleCountTasks data);
}
