/*
 * Manages the lifecycle of an order-management transition attempt. The current attempt is the
 * newest one whose status is NotStarted, InProgress, Live or Cancelling, and each public mutator
 * checks the user name, resolves that attempt and saves through the one shared ManagerContext.
 * Cancellation runs in three calls: CancelAttemptAsync moves the attempt to Cancelling,
 * PerformCancellationCleanupAsync deletes and reverts the new-side data while it is Cancelling,
 * and FinalizeCancellationAsync sets Cancelled. Cleanup mixes set-based
 * ExecuteUpdate/ExecuteDelete statements with service deletes that are followed by
 * ChangeTracker.Clear. A Cancelled attempt is no longer current, so CreateAttemptAsync can start a
 * new one.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Mediator;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.Items.Conversion;
using CYNOTIA.Mgr.Services.Transition.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Create;
using CYNOTIA.Mgr.Services.SalesOrders.Core;
using CYNOTIA.Mgr.Services.PickTickets.Create;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.UserGroups;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// Orchestrator for the order-management transition cutover.
/// </summary>
public partial class OrderManagementTransitionService(ILogger<OrderManagementTransitionService> logger,
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IItemBomService itemBomService,
        ISalesOrderCreateService salesOrderCreateService,
        ISalesOrderService salesOrderService,
        IPickTicketCreateService pickTicketCreateService,
        IFulfillableConsolidationService fulfillableConsolidationService,
        IFulfillableConsolidationCreateService fulfillableConsolidationCreateService,
        IOrderFulfillmentService orderFulfillmentService,
        IUserGroupService userGroupService,
        IDocumentBlobStore documentBlobStore,
        ILocationService locationService,
        IAreaZoneMappingService areaZoneMappingService,
        IItemBundleConversionService itemBundleConversionService,
        IPublisher publisher) : IOrderManagementTransitionService
{
    private const int _orphanSyncFreshnessHours = 24;

    /// <summary>Per-chunk size for the bulked sales order header phases.</summary>
    private const int _orderHeaderChunkSize = 250;

    /// <summary>Cap on tag value length.</summary>
    private const int _maxTagValueLength = 200;

    // Tag value prefixes used for the transition-derived tags.
    private const string _vendorNameTagPrefix = "VendorName:";
    private const string _eCommerceShopTagPrefix = "ECommerceShop:";
    private const string _internalNotesTagPrefix = "InternalNotes:";
    private const string _giftMessageTagPrefix = "GiftMessage:";
    private const string _systemDefinedFieldTagPrefix = "SystemDefinedField:";
    /// <summary>
    /// The leading asterisk is part of the prefix, so only tag values beginning with
    /// "*IntegrationStatus:" match it in the cleanup delete.
    /// </summary>
    private const string _integrationStatusTagPrefix = "*IntegrationStatus:";

    private const string _integrationStatusErrorMarker = "ERROR:";

    /// <summary>Maximum number of rows processed per snapshot-phase batch.</summary>
    private const int _snapshotChunkSize = 5000;

    /// <summary>Log a progress line every N chunks inside a bulk operation.</summary>
    private const int _progressLogChunkInterval = 4;

    // Default process names.
    private const string _defaultAllocationProcessName = "Default";
    private const string _defaultPackingProcessName = "Default";

    private const string _bulkPickOrderProcessName = "Batch Pick - Bulk";
    private const string _compartmentPickOrderProcessName = "Batch Pick - Compartments";

    /// <summary>Batch-name prefix on a PackOne pick ticket batch.</summary>
    private const string _packOneBatchPrefix = "PackOne";

    /// <summary>SKU suffix on a line item that was issued as a bundle.</summary>
    private const string _bundleParentSuffix = "-bundle";

    private const int _printMessageBackfillCutoffDays = 30;

    // The pieces name the context differently; all are the one ManagerContext.
    private ManagerContext _dbContext => db; private ManagerContext _context => db; private ManagerContext _db => db; private ManagerContext manCon => db;
    /// <summary>
    /// These properties hold no state of their own. Work done through any alias goes to the same
    /// context and change tracker, so clearing the tracker through one of them detaches entities
    /// for all of them.
    /// </summary>
    private ManagerContext dbContext => db; private ManagerContext transDb => db; private ManagerContext dataContext => db; private ManagerContext umDb => db; private ManagerContext context => db;
    private ILogger _logger => logger; private ISalesOrderService _salesOrderSvc => salesOrderService; private ILocationService _locationSvc => locationService; private IItemBomService _itemBomService => itemBomService;
    private ManagerContext DbContext => db; private ILogger Logger => logger; private IUserGroupService UserGroupService => userGroupService; private ILocationService _locationNameProvider => locationService;

    /// <inheritdoc />
    public async Task<OrderManagementTransitionAttempt?> GetCurrentAttemptAsync(CancellationToken cancellationToken = default)
    {
        // When several attempts match, the one with the latest CreatedDateTime wins, and null
        // means none match. Cancelled and any other status outside these four are invisible here.
        return await db.OrderManagementTransitionAttempts
            .Where(a => a.Status == TransitionStatus.NotStarted
                     || a.Status == TransitionStatus.InProgress
                     || a.Status == TransitionStatus.Live
                     || a.Status == TransitionStatus.Cancelling)
            .OrderByDescending(a => a.CreatedDateTime)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<OrderManagementTransitionAttempt>> CreateAttemptAsync(string createdBy,
        CancellationToken cancellationToken = default)
    {
        // A blank or whitespace-only user name is rejected before any database access.
        if (string.IsNullOrWhiteSpace(createdBy))
        {
            return TransitionErrors.UserRequired;
        }

        var current = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        // A Live attempt also blocks creation. Only an attempt outside the four current statuses,
        // such as a Cancelled one, lets a new attempt be created.
        if (current is not null)
        {
            return current.Status == TransitionStatus.Cancelling
                ? TransitionErrors.CancellationInProgress
                : TransitionErrors.CurrentAttemptExists;
        }

        // The new attempt starts with NotStarted as both its status and its step, and the creating
        // user goes into UpdatedBy.
        var attempt = new OrderManagementTransitionAttempt
        {
            Status = TransitionStatus.NotStarted,
            CurrentStep = TransitionStep.NotStarted,
            UpdatedBy = createdBy,
        };
        db.OrderManagementTransitionAttempts.Add(attempt);
        // The attempt is saved before the processes are seeded, so a seeding failure never removes
        // it, and its Id is available for the warning below.
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        // Seed the default processes. Best-effort: a failure is logged and the attempt is still
        // returned.
        var processResult = await EnsureDefaultProcessesAsync(createdBy, cancellationToken).ConfigureAwait(false);
        if (processResult.IsError)
        {
            // Error descriptions are joined with "; ". For example, two errors "A" and "B" log as
            // "A; B".
            logger.LogWarning("Failed to seed default Allocation/Picking/Order Processes for new transition attempt {AttemptId}: {Errors}",
                attempt.Id, string.Join("; ", processResult.Errors.Select(e => e.Description)));
        }

        return attempt;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UpdateNotesAsync(string? notes, string updatedBy,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return TransitionErrors.UserRequired;
        }

        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null)
        {
            return TransitionErrors.NoCurrentAttempt;
        }

        // Notes are overwritten unconditionally, and a null value clears them. This is allowed for
        // any current status, including Cancelling and Live.
        attempt.Notes = notes;
        attempt.UpdatedBy = updatedBy;
        attempt.UpdatedDateTime = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return new Success();
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> MarkBgProcessorCleanupCompleteAsync(string updatedBy,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return TransitionErrors.UserRequired;
        }

        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null)
        {
            return TransitionErrors.NoCurrentAttempt;
        }

        // Only a Completed attempt without the timestamp is updated; anything else is a no-op
        // success, so callers can replay this step.
        if (attempt.Status != TransitionStatus.Live || attempt.BgProcessorCleanupCompletedUtc.HasValue)
        {
            // The first stamp is never overwritten. A non-Live attempt is left untouched but still
            // reports success.
            return new Success();
        }

        // One captured time is used for both fields, so the cleanup stamp and UpdatedDateTime are
        // identical.
        var now = DateTime.UtcNow;
        attempt.BgProcessorCleanupCompletedUtc = now;
        attempt.UpdatedBy = updatedBy;
        attempt.UpdatedDateTime = now;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return new Success();
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> AdvanceBgProcessorSyncWatermarkAsync(DateTime passStartUtc,
        string updatedBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return TransitionErrors.UserRequired;
        }

        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null)
        {
            return TransitionErrors.NoCurrentAttempt;
        }

        // Idempotency / monotonicity: ignore stale calls (a delayed retry from an earlier pass
        // must not rewind the watermark).
        if (attempt.LastBgProcessorSyncUtc.HasValue
            && attempt.LastBgProcessorSyncUtc.Value >= passStartUtc)
        {
            // Equal timestamps are also ignored. With a stored 10:00, a pass start of 09:55 or
            // 10:00 changes nothing, while 10:05 advances it.
            return new Success();
        }

        // Both fields take the pass start rather than the current time, so the next call compares
        // against when this pass began. The orphan-sync time moves in lockstep with the watermark.
        attempt.LastBgProcessorSyncUtc = passStartUtc;
        attempt.OrphansSyncedUtc = passStartUtc;
        attempt.UpdatedBy = updatedBy;
        // UpdatedDateTime uses the wall clock, so it can differ from the watermark values above.
        attempt.UpdatedDateTime = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return new Success();
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> CancelAttemptAsync(string updatedBy,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return TransitionErrors.UserRequired;
        }

        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null)
        {
            return TransitionErrors.NoCurrentAttemptToCancel;
        }

        // A repeated cancel succeeds without rewriting CancelledUtc or UpdatedBy.
        if (attempt.Status == TransitionStatus.Cancelling)
        {
            return new Success();
        }

        // Only NotStarted and InProgress can be cancelled, so a Live attempt gets CancelNotValid.
        if (attempt.Status != TransitionStatus.NotStarted && attempt.Status != TransitionStatus.InProgress)
        {
            return TransitionErrors.CancelNotValid;
        }

        var now = DateTime.UtcNow;
        // While Cancelling, the attempt is still current. CreateAttemptAsync then answers
        // CancellationInProgress, and the cleanup and finalize calls accept it.
        attempt.Status = TransitionStatus.Cancelling;
        attempt.CancelledUtc = now;
        attempt.UpdatedBy = updatedBy;
        attempt.UpdatedDateTime = now;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return new Success();
    }

    /// <inheritdoc />
    public async Task<ErrorOr<IReadOnlyList<string>>> PerformCancellationCleanupAsync(string updatedBy,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return TransitionErrors.UserRequired;
        }

        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null)
        {
            return TransitionErrors.NoCurrentAttemptToCancel;
        }

        // Cleanup requires CancelAttemptAsync to have run first. Any other status returns
        // CleanupNotValid without touching data.
        if (attempt.Status != TransitionStatus.Cancelling)
        {
            return TransitionErrors.CleanupNotValid;
        }

        // Bulk cleanup paths can take well over the default timeout — give this one a wide berth.
        db.Database.SetCommandTimeout(TimeSpan.FromMinutes(10));

        // Capture the migrated order numbers up-front; the returned list lets the caller clean up
        // the source-side rows.
        var orderNumbers = await db.SalesOrders.AsNoTracking().Select(so => so.OrderNumber).ToListAsync(cancellationToken).ConfigureAwait(false);

        // If any step fails, the cleanup stops and the error is returned; the attempt stays in
        // CancellationInProgress so the cleanup can be retried.

        // NULL out SourcePrintJobId on PrintMessages before deleting the SalesOrders.
        await UnlinkLegacyPrintMessagesAsync(cancellationToken).ConfigureAwait(false);

        // Delete SalesOrders (and the rows that reference them) via the canonical service.
        var deleteSoResult = await DeleteAllNewSideSalesOrdersAsync(orderNumbers, cancellationToken).ConfigureAwait(false);
        // Steps that already ran stay committed, because each step writes on its own. The status
        // is left unchanged, so a retry reruns the whole sequence, and each step only acts on rows
        // still present.
        if (deleteSoResult.IsError)
        {
            return deleteSoResult.Errors;
        }

        // The tag delete runs after the SalesOrders are deleted, so a SalesOrder failure above
        // leaves these tags in place.
        await DeleteTransitionDerivedTagsAsync(cancellationToken).ConfigureAwait(false);
        // Remove PackOne pick ticket batches after the SalesOrders are gone.
        await DeleteOrphanPickTicketBatchesAsync(cancellationToken).ConfigureAwait(false);
        // A user-group failure returns here after tags and pick ticket batches have already been
        // removed, while assignments, bundle, kit, package template and settings reverts have not
        // run.
        var deleteUgResult = await DeleteMigratedUserGroupsAsync(cancellationToken).ConfigureAwait(false);
        if (deleteUgResult.IsError)
        {
            return deleteUgResult.Errors;
        }
        // The statements behind this call have no filter and no error result, so every assignment
        // row goes, whatever its origin.
        await DeleteTransitionUserAssignmentsAsync(cancellationToken).ConfigureAwait(false);
        // The results of these three reverts are not inspected, and the sequence continues to the
        // settings revert.
        await RevertItemBundleMigrationAsync(cancellationToken).ConfigureAwait(false);
        await RevertKitConversionMigrationAsync(cancellationToken).ConfigureAwait(false);
        await RevertShippingPackageTemplateMigrationAsync(cancellationToken).ConfigureAwait(false);
        // The settings revert runs last, so its error is returned only after every data step has
        // run.
        var revertSettingsResult = await RevertTransitionSettingsAsync(cancellationToken).ConfigureAwait(false);
        if (revertSettingsResult.IsError)
        {
            return revertSettingsResult.Errors;
        }

        // The returned list is the snapshot taken before any deletion, not a list of the rows
        // actually deleted.
        return ErrorOrFactory.From<IReadOnlyList<string>>(orderNumbers);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> FinalizeCancellationAsync(string updatedBy,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return TransitionErrors.UserRequired;
        }

        var attempt = await GetCurrentAttemptAsync(cancellationToken).ConfigureAwait(false);
        if (attempt is null)
        {
            return TransitionErrors.NoCurrentAttemptToCancel;
        }

        if (attempt.Status != TransitionStatus.Cancelling)
        {
            return TransitionErrors.FinalizeNotValid;
        }

        // Cancelled is outside the current-attempt filter, so after this save
        // GetCurrentAttemptAsync no longer returns this attempt and a new one can be created.
        attempt.Status = TransitionStatus.Cancelled;
        attempt.UpdatedBy = updatedBy;
        attempt.UpdatedDateTime = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return new Success();
    }

    /// <summary>
    /// Delete every SalesOrder whose OrderNumber appears in <paramref name="orderNumbers"/> via
    /// the canonical <see cref="ISalesOrderService.DeleteAsync"/>, bypassing status validation.
    /// </summary>
    private async Task<ErrorOr<Success>> DeleteAllNewSideSalesOrdersAsync(IReadOnlyList<string> orderNumbers,
        CancellationToken cancellationToken)
    {
        // An empty list returns at once, skipping both the query and the service call.
        if (orderNumbers.Count == 0)
        {
            return new Success();
        }

        // Contains becomes an IN list of order numbers, and duplicates in the input do not
        // duplicate ids. The numbers are resolved to ids here, at deletion time.
        var salesOrderIds = await db.SalesOrders.AsNoTracking()
            .Where(so => orderNumbers.Contains(so.OrderNumber))
            .Select(so => so.Id)
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        if (salesOrderIds.Count == 0)
        {
            return new Success();
        }

        // All ids are passed in a single call, and its errors are returned unchanged to the
        // cleanup sequence.
        var deleteResult = await salesOrderService.DeleteAsync(salesOrderIds).ConfigureAwait(false);
        if (deleteResult.IsError)
        {
            return deleteResult.Errors;
        }

        // Clearing the shared tracker detaches everything, including the attempt loaded by the
        // caller. Any later change must re-query before it is saved.
        db.ChangeTracker.Clear();
        return new Success();
    }

    /// <summary>
    /// NULL out <see cref="PrintMessage.SourcePrintJobId"/> on every PrintMessage that has one.
    /// </summary>
    private async Task UnlinkLegacyPrintMessagesAsync(CancellationToken cancellationToken)
    {
        // This is a single set-based UPDATE that runs immediately, outside SaveChanges and the
        // change tracker. It nulls the link while leaving the PrintMessages themselves in place.
        await db.PrintMessages
            .Where(pm => pm.SourcePrintJobId != null)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(pm => pm.SourcePrintJobId, (Guid?)null),
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes in one statement every tag whose Value starts with one of the six prefixes. For
    /// example, "VendorName:X" is deleted but "Vendor:X" is not, and tracked Tag entities are not
    /// updated.
    /// </summary>
    private async Task DeleteTransitionDerivedTagsAsync(CancellationToken cancellationToken)
    {
        await db.Tags
            .Where(t => t.Value.StartsWith(_vendorNameTagPrefix)
                     || t.Value.StartsWith(_eCommerceShopTagPrefix)
                     || t.Value.StartsWith(_internalNotesTagPrefix)
                     || t.Value.StartsWith(_giftMessageTagPrefix)
                     || t.Value.StartsWith(_systemDefinedFieldTagPrefix)
                     || t.Value.StartsWith(_integrationStatusTagPrefix))
            .ExecuteDeleteAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Delete every UserGroup the transition creates — identified by its <c>"Migrated: "</c>
    /// name prefix — through <see cref="IUserGroupService.DeleteUserGroupAsync"/>.
    /// </summary>
    private async Task<ErrorOr<Success>> DeleteMigratedUserGroupsAsync(CancellationToken cancellationToken)
    {
        // The prefix includes the colon and trailing space, so "Migrated: Pickers" matches but
        // "Migrated Pickers" does not.
        var ugIds = await db.UserGroups.AsNoTracking()
            .Where(ug => ug.Name.StartsWith("Migrated: "))
            .Select(ug => ug.Id)
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        if (ugIds.Count == 0)
        {
            return new Success();
        }

        // Groups are deleted one at a time. A failure returns at once, leaving earlier groups
        // deleted and later ones in place, and a retry's query finds only the remaining groups.
        foreach (var ugId in ugIds)
        {
            var result = await userGroupService.DeleteUserGroupAsync(ugId).ConfigureAwait(false);
            if (result.IsError)
            {
                return result.Errors;
            }
        }

        // This detaches anything the group deletes left tracked on the shared context, as the
        // SalesOrder delete step does.
        db.ChangeTracker.Clear();
        return new Success();
    }

    /// <summary>
    /// Wipe every UserFacility and UserZone assignment.
    /// </summary>
    private async Task DeleteTransitionUserAssignmentsAsync(CancellationToken cancellationToken)
    {
        // These are two separate delete statements, and the UserFacility rows are removed before
        // the UserZone rows.
        await db.UserFacilities.ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        await db.UserZones.ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
    }
}
