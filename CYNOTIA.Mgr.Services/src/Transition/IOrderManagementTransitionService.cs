using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// Contract for moving a site from the old order handling to the new one one step at a time. State
/// lives in a single current transition attempt. Step methods report problems through ErrorOr
/// rather than by throwing, so callers must check the result before moving on to the next step.
/// </summary>
public interface IOrderManagementTransitionService
{
    /// <summary>
    /// Gets the current transition attempt, or null if no attempt exists.
    /// </summary>
    Task<OrderManagementTransitionAttempt?> GetCurrentAttemptAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new transition attempt.
    /// </summary>
    Task<ErrorOr<OrderManagementTransitionAttempt>> CreateAttemptAsync(string createdBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks an individual step as completed.
    /// </summary>
    Task<ErrorOr<Success>> AdvanceStepAsync(TransitionStep step, string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates notes on the current transition attempt.
    /// </summary>
    Task<ErrorOr<Success>> UpdateNotesAsync(string notes, string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Cancels the current transition attempt, returning the service to NotStarted state.
    /// </summary>
    Task<ErrorOr<Success>> CancelAttemptAsync(string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs cancellation cleanup. Returns a list of what was cleaned up
    /// for display purposes.
    /// </summary>
    Task<ErrorOr<IReadOnlyList<string>>> PerformCancellationCleanupAsync(string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Completes the cancellation after cleanup: sets TransitionState back to NotStarted.
    /// </summary>
    Task<ErrorOr<Success>> FinalizeCancellationAsync(string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks the BgProcessorCleanup step as completed.
    /// </summary>
    Task<ErrorOr<Success>> MarkBgProcessorCleanupCompleteAsync(string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Advances the background processor sync watermark based on <paramref name="passStartUtc"/>.
    /// </summary>
    Task<ErrorOr<Success>> AdvanceBgProcessorSyncWatermarkAsync(DateTime passStartUtc, string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets dashboard data for the transition dashboard view.
    /// </summary>
    Task<ErrorOr<TransitionDashboardData>> GetTransitionDashboardDataAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns read-only potential bundle suggestions. Does not create or modify bundles.
    /// </summary>
    Task<IReadOnlyList<BundleSuggestion>> GetBundleSuggestionsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a bundle from a suggestion answer.
    /// </summary>
    Task<ErrorOr<BundleSuggestion>> CreateBundleFromSuggestionAsync(CreateBundleFromSuggestionRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Flips cycle counts to the new system, then marks CycleCountsFlipped completed.
    /// </summary>
    Task<ErrorOr<Success>> FlipCycleCountsAsync(string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Completes go-live.
    /// </summary>
    Task<ErrorOr<Success>> GoLiveAsync(string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Cancels go-live and reverts its changes.
    /// </summary>
    Task<ErrorOr<Success>> CancelAndRevertGoLiveAsync(string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads the interactive zone-to-facility mapping list.
    /// </summary>
    Task<ErrorOr<List<ZoneMappingItem>>> GetZoneMappingsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets or changes a zone's facility affiliation and the facility of the locations in that zone.
    /// <paramref name="overrideLocationFacility"/> controls whether locations that already have a facility are re-pointed.
    /// </summary>
    Task<ErrorOr<ZoneMappingApplyResult>> MapZoneToFacilityAsync(int zoneId, Guid facilityId,
        bool overrideLocationFacility, string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bulk-assigns a facility on every location with no facility yet. Returns the count assigned.
    /// </summary>
    Task<ErrorOr<int>> AssignFacilityToUnmappedLocationsAsync(Guid facilityId, string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Default Processes step. Ensures the system has a default fulfillable OrderProcess.
    /// </summary>
    Task<ErrorOr<Success>> EnsureDefaultProcessesAsync(string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads the Order Process Designations grid and the Order Process dropdown list.
    /// </summary>
    Task<ErrorOr<List<OrderProcessListItem>>> GetOrderProcessListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies the selected OrderProcess to all orders. Returns the number of orders affected.
    /// </summary>
    Task<ErrorOr<int>> ApplyDefaultOrderProcessToAllOrdersAsync(Guid orderProcessId, string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the Default Fulfillable Order Process. Passing null clears the default.
    /// </summary>
    Task<ErrorOr<Success>> SetDefaultFulfillableOrderProcessAsync(Guid? orderProcessId, string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Facility step. Applies <paramref name="facilityId" /> to pick tickets. Returns the count updated.
    /// </summary>
    Task<ErrorOr<int>> ApplyFacilityToAllPickTicketsAsync(Guid facilityId, string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sync SalesOrders step.
    /// </summary>
    Task<ErrorOr<SyncResult>> SyncOrderHeadersToSalesOrdersAsync(string updatedBy,
        Guid? defaultOrderProcessId = null, Guid? defaultFacilityId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sync SalesOrders step with explicit defaults and an optional batch cutoff.
    /// </summary>
    Task<ErrorOr<SyncResult>> SyncOrderHeadersToSalesOrdersAsync(string updatedBy,
        Guid? defaultOrderProcessId, Guid? defaultFacilityId,
        DateTime? cutoffUtc, AppSettings? preloadedSettings = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Syncs order headers that have not been synced yet.
    /// </summary>
    Task<ErrorOr<SyncResult>> SyncUnsyncedOrderHeadersAsync(string updatedBy,
        Guid? defaultOrderProcessId = null, Guid? defaultFacilityId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Partitions areas and zones for the new system. The revert method on the next line is its
    /// counterpart and returns its own result type, so a sync can be undone apart from the rest of
    /// go-live.
    /// </summary>
    Task<ErrorOr<SyncResult>> SyncAreaZonePartitionsAsync(string updatedBy, CancellationToken cancellationToken = default);
    /// <summary>
    /// Undoes the partitioning done by SyncAreaZonePartitionsAsync and reports the outcome as an
    /// AreaZoneRevertResult instead of a SyncResult.
    /// </summary>
    Task<ErrorOr<AreaZoneRevertResult>> RevertAreaZonePartitionsAsync(string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Syncs Items from ItemInfo on transition go-live.
    /// </summary>
    Task<ErrorOr<SyncResult>> SyncItemInfoAsync(string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>Sync pinned to a batch-wide cutoff.</summary>
    Task<ErrorOr<SyncResult>> SyncItemInfoAsync(string updatedBy,
        DateTime? cutoffUtc, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ensures Group rows exist for users.
    /// </summary>
    Task<ErrorOr<SyncResult>> SyncGroupsForUsersAsync(string updatedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Seeds item bundles from ItemInfo during go-live.
    /// </summary>
    Task<ErrorOr<SyncResult>> SyncItemBundlesAsync(string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Syncs box configs to shipping package templates.
    /// </summary>
    Task<ErrorOr<SyncResult>> SyncBoxConfigsToShippingPackageTemplatesAsync(string updatedBy,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Operator-confirmed item-to-kit conversion.
    /// </summary>
    Task<ErrorOr<SyncResult>> ConvertItemsToKitsAsync(IReadOnlyList<KitConversionInput> conversions,
        string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Operator-confirmed item-to-bundle conversion. <paramref name="dryRun"/> computes the result without saving.
    /// </summary>
    Task<ErrorOr<BundleConversionResult>> ConvertItemsToBundlesAsync(
        IReadOnlyList<BundleConversionInput> conversions, string updatedBy, bool dryRun = false,
        CancellationToken cancellationToken = default);
}
