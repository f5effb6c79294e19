/*
 * Handles the lifecycle of fulfillable consolidations in ManagerContext: assigning a packing
 * process, releasing lines from a device, completing, cancelling, deleting, holding, releasing,
 * recalculating status and merging. Single-consolidation operations load a tracked row, check its
 * status, change it and persist with one SaveChangesAsync. The bulk operations pick eligible ids
 * first and then write with ExecuteUpdateAsync in chunks, which goes around the change tracker.
 * That is why CompleteAsync and CancelAsync reload before they decide. Validation, not-found and
 * conflict outcomes come back as ErrorOr errors, and _db and _publisher come from the base class.
 */
using ErrorOr;
using LinqKit;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Services.Merging;
using CYNOTIA.Cmn.Services.Merging.Builders;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core
{
    public partial class FulfillableConsolidationService : FulfillableConsolidationServiceBase, IFulfillableConsolidationService
    {
        /// <summary>
        /// Limits how many ids go into the Contains filter of each bulk update statement. For
        /// example, 4500 ids run as three statements covering 2000, 2000 and 500 ids.
        /// </summary>
        private const int _chunkSize = 2000;
        private readonly ILogger<FulfillableConsolidationService> _logger;

        /// <summary>
        /// The context and publisher go to the base class, which exposes them as _db and _publisher
        /// for every method below.
        /// </summary>
        public FulfillableConsolidationService(ManagerContext db, IPublisher publisher, ILogger<FulfillableConsolidationService> logger) : base(db, publisher)
        {
            _logger = logger;
        }

        // AttachPickTicketAsync, ProjectFromPickTicketAsync and EnsureOpenFulfillmentAsync: the
        // fuller copies are built, in FulfillableConsolidationService.PickTicketsAndFulfillments.cs
        // and FulfillableConsolidationService.ProjectFromPickTicket.cs.

        public async Task<ErrorOr<Success>> SetPackingProcessAsync(Guid consolidationId, Guid packingProcessId, string updatedBy, CancellationToken cancellationToken = default)
        {
            // Checked before any query, so a blank user name fails without touching the database.
            if (string.IsNullOrWhiteSpace(updatedBy))
                return Error.Validation("General.Validation", "User associated with the operation can't be blank.");

            // Lines are loaded here because the check for lines active on a device reads them from
            // this same load.
            var consolidation = await _db.FulfillableConsolidations
                .Include(fc => fc.Lines)
                .FirstOrDefaultAsync(o => o.Id == consolidationId, cancellationToken).ConfigureAwait(false);

            if (consolidation == null)
                return Error.NotFound("General.NotFound", "Can't find consolidation.");

            // Read without tracking, since the row only needs to exist and supply its Id.
            var packingProcess = await _db.PackingProcesses.AsNoTracking()
                .FirstOrDefaultAsync(op => op.Id == packingProcessId, cancellationToken).ConfigureAwait(false);

            if (packingProcess == null)
                return Error.NotFound("General.NotFound", "Could not find packing process.");

            // Any status other than Available or Draft is refused, so an InProgress or OnHold
            // consolidation returns a conflict.
            if (consolidation.Status is not (PickTicketConsolidationStatus.Available or PickTicketConsolidationStatus.Draft))
                return Error.Conflict("General.Conflict",
                    "Cannot update the Packing Process of a Consolidation that is not Available or Draft.");

            // Lines are typed as the base line class, so OfType narrows them to lines that carry
            // PackActive. A single active line blocks the change.
            if (consolidation.Lines.OfType<FulfillableConsolidationLine>().Any(fcl => fcl.PackActive))
                return Error.Conflict("General.Conflict",
                    "Cannot update the Packing Process of a Consolidation that is active on a device.");

            // The value is the requested id, read back from the row found above.
            consolidation.PackingProcessId = packingProcess.Id;
            consolidation.UpdatedBy = updatedBy;
            consolidation.UpdatedDateTime = DateTime.UtcNow;
            // One save persists the packing process id, the user and the timestamp together.
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            return Result.Success;
        }

        /// <summary>
        /// Takes no cancellation token and records no user or update time on the consolidation.
        /// </summary>
        public async Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid consolidationId)
        {
            var consolidation = await _db.FulfillableConsolidations
                .Include(fc => fc.Lines)
                .FirstOrDefaultAsync(fc => fc.Id == consolidationId).ConfigureAwait(false);

            if (consolidation == null)
                return Error.NotFound("General.NotFound", "Cannot find fulfillable consolidation.");

            // Every line loses its active flag, but only lines that are not fully packed also lose
            // their DeviceId. A Packed line keeps its device, while a partly packed line has it
            // cleared.
            foreach (var line in consolidation.Lines.OfType<FulfillableConsolidationLine>())
            {
                line.PackActive = false;
                if (!LinePackedComplete(line))
                    line.DeviceId = null;
            }

            // One save covers all changed lines. A consolidation with no lines still succeeds.
            await _db.SaveChangesAsync().ConfigureAwait(false);
            return Result.Success;
        }

        // ResetPacksAsync: the fuller copy is built, in FulfillableConsolidationService.ResetPacks.cs.



        public async Task<ErrorOr<Success>> CompleteAsync(Guid consolidationId, CancellationToken cancellationToken = default)
        {
            // Not-found is decided on this first read, before the reload below.
            var consolidation = await _db.FulfillableConsolidations
                .FirstOrDefaultAsync(c => c.Id == consolidationId, cancellationToken).ConfigureAwait(false);
            if (consolidation == null)
                return FulfillableConsolidationErrors.NotFound;
            // Status changes go out through ExecuteUpdateAsync, so a row this scope already tracks may
            // hold an old status: the decision is taken on the one stored.
            await _db.Entry(consolidation).ReloadAsync(cancellationToken).ConfigureAwait(false);

            // Terminal statuses are tested first so they get their own error, separate from the
            // general invalid-transition error.
            if (consolidation.Status is PickTicketConsolidationStatus.Completed or PickTicketConsolidationStatus.Cancelled)
                return FulfillableConsolidationErrors.ConsolidationTerminal(consolidationId, consolidation.Status);

            // Only work that was released (Available) or started (InProgress) can be completed.
            if (consolidation.Status is not (PickTicketConsolidationStatus.Available or PickTicketConsolidationStatus.InProgress))
                return FulfillableConsolidationErrors.InvalidTransition(consolidation.Status, PickTicketConsolidationStatus.Completed);

            // One timestamp serves both CompletedUtc and UpdatedDateTime, so the two always match.
            // UpdatedBy is not changed here.
            var now = DateTime.UtcNow;
            consolidation.Status = PickTicketConsolidationStatus.Completed;
            consolidation.CompletedUtc = now;
            consolidation.UpdatedDateTime = now;
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            return Result.Success;
        }

        /// <summary>
        /// Only Completed and Cancelled are refused, so any other status, Draft or OnHold included,
        /// can be cancelled.
        /// </summary>
        public async Task<ErrorOr<Success>> CancelAsync(Guid consolidationId, string? reason = null, CancellationToken cancellationToken = default)
        {
            var consolidation = await _db.FulfillableConsolidations
                .FirstOrDefaultAsync(c => c.Id == consolidationId, cancellationToken).ConfigureAwait(false);
            if (consolidation == null)
                return FulfillableConsolidationErrors.NotFound;
            // Reloaded for the same reason as in CompleteAsync, so the terminal check sees the
            // stored status.
            await _db.Entry(consolidation).ReloadAsync(cancellationToken).ConfigureAwait(false);

            if (consolidation.Status is PickTicketConsolidationStatus.Completed or PickTicketConsolidationStatus.Cancelled)
                return FulfillableConsolidationErrors.ConsolidationTerminal(consolidationId, consolidation.Status);

            // One timestamp is shared by CancelledUtc and UpdatedDateTime.
            var now = DateTime.UtcNow;
            consolidation.Status = PickTicketConsolidationStatus.Cancelled;
            consolidation.CancelledUtc = now;
            consolidation.UpdatedDateTime = now;
            // The reason is kept with the notes, joined like the merge joins notes.
            if (!string.IsNullOrWhiteSpace(reason))
                consolidation.Notes = string.Join("; ", new[] { consolidation.Notes, reason }.Where(s => !string.IsNullOrWhiteSpace(s)));
            // Joining notes "fragile" with reason "late" gives "fragile; late". With blank notes
            // the result is just "late". This save then persists status, timestamps and notes
            // together.
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            return Result.Success;
        }

        /// <summary>
        /// Merges two consolidations by their human-readable keys (order number +
        /// consolidation number), resolving each to its Guid and dispatching to the
        /// GUID overload. Destination = surviving consolidation; sources = consolidations to be absorbed.
        /// </summary>
        public async Task<ErrorOr<Success>> MergeAsync(MergeFulfillableConsolidationsWithNames data, string updatedBy, CancellationToken cancellationToken = default)
        {
            // Both lookups filter on the same order number, so source and destination must belong
            // to one order. Projecting to a nullable Guid makes a missing row come back as null
            // rather than an empty Guid.
            var srcConsolidationId = await _db.FulfillableConsolidations.AsNoTracking()
                .Where(c => c.Order.OrderNumber == data.OrderNumber && c.PickTicketConsolidationNumber == data.SourcePickTicketConsolidationNumber)
                .Select(c => (Guid?)c.Id)
                .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

            // The pattern binds the non-null id. A missing source returns NotFound before the
            // destination is looked up.
            if (srcConsolidationId is not { } resolvedSourceId)
                return FulfillableConsolidationErrors.NotFound;

            // Same lookup as for the source, keyed by the destination consolidation number.
            var srcDestinationId = await _db.FulfillableConsolidations.AsNoTracking()
                .Where(c => c.Order.OrderNumber == data.OrderNumber && c.PickTicketConsolidationNumber == data.DestinationPickTicketConsolidationNumber)
                .Select(c => (Guid?)c.Id)
                .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

            // This returns the same NotFound error as a missing source, so a caller cannot tell
            // from the error which one was absent.
            if (srcDestinationId is not { } resolvedDestinationId)
                return FulfillableConsolidationErrors.NotFound;

            // The name-keyed request is rebuilt as an id-keyed one. Config and both override lists
            // are carried across unchanged.
            var guidData = new MergeFulfillableConsolidationsWithIds
            {
                SourceId = resolvedSourceId,
                DestinationId = resolvedDestinationId,
                Config = data.Config,
                OverrideFields = data.OverrideFields,
                OverrideLineFields = data.OverrideLineFields
            };

            // All merge work happens in the id overload. This method only resolves the keys.
            return await MergeAsync(guidData, updatedBy, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Merges two consolidations by their Guid keys. Applies <c>Config</c>
        /// (ConflictStrategy, NullResolution, CombineNotes) when consolidation
        /// header values conflict. Line mapping, referenced-entity stamping, and the
        /// consolidation header cannot be overriden. <para/>
        /// Referenced entities like packs operate as usual.
        /// </summary>
        public async Task<ErrorOr<Success>> MergeAsync(MergeFulfillableConsolidationsWithIds data, string updatedBy, CancellationToken cancellationToken = default)
        {
            // The fuller copy of this merge is MergeConsolidationsAsync (FulfillableConsolidationService.MergeConsolidations.cs).
            return await MergeConsolidationsAsync(data, updatedBy, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads a consolidation with the snapshot collections <see cref="MergeAsync(MergeFulfillableConsolidationsWithIds, string, CancellationToken)"/>
        /// needs — header, Order + CustomerAccount, Lines (with packs + shipping
        /// packages) — returning null when the consolidation doesn't exist.
        /// </summary>
        private async Task<FulfillableConsolidation?> LoadForMergeAsync(Guid consolidationId, CancellationToken cancellationToken)
        {
            // Lines is declared as the base line type, so the casts in ThenInclude are needed to
            // reach Packs and ShippingPackageItems on the derived line. The two Include(Lines)
            // chains load one Lines collection with both children. The query tracks its results so
            // the merge's edits are saved.
            var consolidation = await _db.FulfillableConsolidations
                .Include(fc => fc.Order)
                .Include(fc => fc.Lines).ThenInclude(l => ((FulfillableConsolidationLine)l).Packs)
                .Include(fc => fc.Lines).ThenInclude(l => ((FulfillableConsolidationLine)l).ShippingPackageItems)
                .Include(fc => fc.PickTickets)
                .Include(fc => fc.OrderFulfillments).ThenInclude(of => of.ShippingPackages)
                .FirstOrDefaultAsync(fc => fc.Id == consolidationId, cancellationToken).ConfigureAwait(false);

            // Null when no consolidation has this id. The caller decides the error.
            return consolidation;
        }

        /// <summary>
        /// Applies a resolved source line onto a destination line, returning the error on
        /// failure or <see cref="Result.Success"/>.
        /// </summary>
        private ErrorOr<Success> MergeConsolidationLines(FulfillableConsolidationLine srcLine, FulfillableConsolidationLine dstLine, MergeFulfillableConsolidationsWithIds data, MergeConfiguration<PickTicketConsolidationLine> lineMergeConfig)
        {
            // Starts as the caller's override list. It is replaced below by a filtered copy rather
            // than changed in place.
            var lineOverrides = data.OverrideLineFields;

            // Notes are joined before the apply step, for example "A" and "B" give "A; B". When
            // both are blank the result is an empty string.
            if (data.Config.CombineLineNotes)
            {
                dstLine.Notes = string.Join("; ",
                    new[] { dstLine.Notes, srcLine.Notes }
                        .Where(s => !string.IsNullOrWhiteSpace(s)));

                // Notes is dropped from the overrides, compared case-insensitively, so the apply
                // step cannot replace the joined value. ToList builds a new list, leaving
                // data.OverrideLineFields as it was.
                lineOverrides = lineOverrides.Where(f =>
                    !string.Equals(f, nameof(FulfillableConsolidationLine.Notes),
                        StringComparison.OrdinalIgnoreCase)).ToList();
            }

            // Runs before quantity and children are touched. On error, the line's quantity, packs
            // and package items stay as they were, though joined notes may already be set.
            var result = MergeApplier.Apply(srcLine, dstLine, lineOverrides, lineMergeConfig);

            if (result.IsError) return result.Errors;

            // Quantities add up, so a destination of 3 merged with a source of 5 ends at 8.
            dstLine.Quantity += srcLine.Quantity;

            // Packs are pointed at the destination line so they outlive the removal of the source
            // line.
            foreach (var pSrc in srcLine.Packs)
                pSrc.FulfillableConsolidationLineId = dstLine.Id;

            // Shipping package items are moved the same way, keeping package contents tied to a
            // surviving line.
            foreach (var sPkgItem in srcLine.ShippingPackageItems)
                sPkgItem.FulfillableConsolidationLineId = dstLine.Id;

            // Only marks the source line for deletion. Nothing is saved here, so the caller's save
            // commits the removal, the re-parented children and the quantity together.
            _db.PickTicketConsolidationLines.Remove(srcLine);

            return Result.Success;
        }

        /// <summary>
        /// Returns the fulfillment id to use, plus whether this call created it.
        /// </summary>
        private async Task<(Guid FulfillmentId, bool Created)> EnsureOpenFulfillmentInternalAsync(Guid consolidationId, Guid orderId, int sequence, CancellationToken cancellationToken)
        {
            // Any fulfillment for this consolidation that is not Complete is reused. If several
            // exist, the first one returned wins.
            var existingId = await _db.OrderFulfillments.AsNoTracking()
                .Where(of => of.FulfillableConsolidationId == consolidationId
                             && of.Status != OrderFulfillmentStatus.Complete)
                .Select(of => (Guid?)of.Id)
                .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

            // Returning early means nothing is created, saved or published.
            if (existingId is { } openFulfillmentId)
                return (openFulfillmentId, false);

            // A missing order gives an empty order number, which produces a fulfillment number
            // such as "-OF-1".
            var orderNumber = await _db.Orders.AsNoTracking()
                .Where(o => o.Id == orderId)
                .Select(o => o.OrderNumber)
                .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false) ?? string.Empty;

            // The projection to a nullable int lets MaxAsync return null instead of failing when
            // the order has no fulfillments yet. The maximum covers the whole order, not only this
            // consolidation.
            var maxFulfillmentNumber = await _db.OrderFulfillments
                .Where(of => of.OrderId == orderId)
                .Select(of => (int?)of.FulfillmentNumber)
                .MaxAsync(cancellationToken).ConfigureAwait(false);

            // A null maximum gives 0 + 1 = 1, and an existing maximum of 3 gives 4.
            var fulfillmentNumber = maxFulfillmentNumber.GetValueOrDefault() + 1;
            var now = DateTime.UtcNow;

            var fulfillment = new OrderFulfillment
            {
                OrderId = orderId,
                FulfillableConsolidationId = consolidationId,
                FulfillmentNumber = fulfillmentNumber,
                OrderFulfillmentNumber = $"{orderNumber}-OF-{fulfillmentNumber}",
                Status = OrderFulfillmentStatus.Available,
                Sequence = sequence,
                UpdatedBy = "SYSTEM",
                UpdatedDateTime = now,
                CreatedDateTime = now
            };

            _db.OrderFulfillments.Add(fulfillment);
            // Saved before publishing, so the event refers to a row that is already stored.
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            _logger.LogInformation("Created OrderFulfillment {FulfillmentId} ({FulfillmentNumber}) for fulfillable consolidation {ConsolidationId}.",
                fulfillment.Id, fulfillment.OrderFulfillmentNumber, consolidationId);

            // The create event goes out through the Mediator publisher only on the creating path.
            await _publisher.Publish(new OrderFulfillmentCreateEvent(fulfillment.Id), cancellationToken).ConfigureAwait(false);

            return (fulfillment.Id, true);
        }

        /// <summary>
        /// A line counts as complete when it is Packed or PackedWithShortPacks. Any other pack
        /// status does not.
        /// </summary>
        private static bool LinePackedComplete(FulfillableConsolidationLine line)
        {
            return line.PackStatus == PackStatus.Packed
                   || line.PackStatus == PackStatus.PackedWithShortPacks;
        }


        /// <summary>
        /// A single id is wrapped into the bulk overload, so it gets the same validation and
        /// Draft-only rule.
        /// </summary>
        public async Task<ErrorOr<Success>> DeleteAsync(Guid consolidationId, string updatedBy, CancellationToken cancellationToken = default)
        {
            return await DeleteAsync(new[] { consolidationId }, updatedBy, cancellationToken: cancellationToken).ConfigureAwait(false);
        }
        public async Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> consolidationIds, string updatedBy, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(updatedBy))
            {
                return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
            }

            // Duplicates are removed so the not-found check compares distinct ids. For example,
            // [a, a, b] becomes [a, b].
            var ids = consolidationIds.Distinct().ToList();
            if (ids.Count == 0)
            {
                return Error.Validation("General.Validation", "Specify at least one consolidation to delete.");
            }

            // Lines are included because they are removed together with the consolidations below.
            var consolidations = await _db.FulfillableConsolidations
                .Include(c => c.Lines)
                .Where(c => ids.Contains(c.Id))
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            var found = consolidations.Select(c => c.Id).ToHashSet();
            // All-or-nothing: one unknown id rejects the whole request before anything is removed.
            if (ids.Any(id => !found.Contains(id)))
            {
                return Error.NotFound("General.NotFound", "One or more consolidations could not be found.");
            }

            // A single non-Draft consolidation rejects the whole batch.
            if (consolidations.Any(c => c.Status != PickTicketConsolidationStatus.Draft))
            {
                return Error.Conflict("General.Conflict", "Can only delete Draft consolidations.");
            }

            var lines = consolidations.SelectMany(c => c.Lines).ToList();
            var lineIds = lines.Select(l => l.Id).ToHashSet();

            // Packs that don't pertain to packages will be removed when removing lines, this can't be helped because we don't cascade deletion.
            // Packs that do pertain to packages won't be removed and are considered to be part of the package data that should be recorded as shipped,

            var orphanPackageItems = (from item in _db.ShippingPackageItems
                                      where lineIds.Contains(item.FulfillableConsolidationLineId)
                                      select item).ToList();

            // Package items, lines and consolidations are all marked for removal and then
            // committed by the one save below.
            _db.ShippingPackageItems.RemoveRange(orphanPackageItems);
            _db.PickTicketConsolidationLines.RemoveRange(lines);
            _db.FulfillableConsolidations.RemoveRange(consolidations);

            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            return Result.Success;
        }


        /// <summary>
        /// Delegates to the bulk overload with a single id.
        /// </summary>
        public async Task<ErrorOr<Success>> RecalculateStatusAsync(Guid consolidationId, CancellationToken cancellationToken = default)
        {
            return await RecalculateStatusesAsync(new[] { consolidationId }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Ids that are not Available or Draft are skipped without error. The returned list says
        /// which ones were put on hold.
        /// </summary>
        public async Task<ErrorOr<IReadOnlyList<Guid>>> HoldAsync(IReadOnlyList<Guid> consolidationIds, string updatedBy, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(updatedBy))
                return Error.Validation("General.Validation", "User associated with the operation can't be blank.");

            var eligibleIds = await _db.FulfillableConsolidations
                .Where(fc => consolidationIds.Contains(fc.Id)
                             && (fc.Status == PickTicketConsolidationStatus.Available || fc.Status == PickTicketConsolidationStatus.Draft))
                .Select(fc => fc.Id)
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            // Each chunk runs as its own update statement. Because ExecuteUpdateAsync bypasses the
            // tracker, entities already loaded in this scope keep their old status.
            foreach (var chunk in eligibleIds.Chunk(_chunkSize))
            {
                await _db.PickTicketConsolidations
                    .Where(fc => chunk.Contains(fc.Id))
                    .ExecuteUpdateAsync(s => s
                            .SetProperty(fc => fc.Status, PickTicketConsolidationStatus.OnHold)
                            .SetProperty(fc => fc.UpdatedDateTime, DateTime.UtcNow)
                            .SetProperty(fc => fc.UpdatedBy, updatedBy),
                        cancellationToken).ConfigureAwait(false);
            }

            // May be empty, for example when no requested id was eligible, and that still counts
            // as success.
            return eligibleIds;
        }

        /// <summary>
        /// Only OnHold consolidations move, and they move to Available. Others are skipped and left
        /// out of the result.
        /// </summary>
        public async Task<ErrorOr<IReadOnlyList<Guid>>> ReleaseAsync(IReadOnlyList<Guid> consolidationIds, string updatedBy, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(updatedBy))
                return Error.Validation("General.Validation", "User associated with the operation can't be blank.");

            var releaseableIds = await _db.FulfillableConsolidations
                .Where(fc => consolidationIds.Contains(fc.Id)
                             && fc.Status == PickTicketConsolidationStatus.OnHold)
                .Select(fc => fc.Id)
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            // Chunked in the same way as in HoldAsync, with one statement per 2000 ids.
            foreach (var chunk in releaseableIds.Chunk(_chunkSize))
            {
                await _db.PickTicketConsolidations
                    .Where(fc => chunk.Contains(fc.Id))
                    .ExecuteUpdateAsync(s => s
                            .SetProperty(fc => fc.Status, PickTicketConsolidationStatus.Available)
                            .SetProperty(fc => fc.UpdatedDateTime, DateTime.UtcNow)
                            .SetProperty(fc => fc.UpdatedBy, updatedBy),
                        cancellationToken).ConfigureAwait(false);
            }

            // Returns exactly the ids that were OnHold when they were selected.
            return releaseableIds;
        }

        public async Task<ErrorOr<Success>> RecalculateStatusesAsync(IEnumerable<Guid> consolidationIds, CancellationToken cancellationToken = default)
        {
            // Duplicates are dropped before chunking, so an id is not written twice in one call.
            var ids = consolidationIds.Distinct().ToList();
            if (ids.Count == 0)
                return Error.Validation("General.Validation", "Specify at least one consolidation to recalculate.");

            foreach (var chunk in ids.Chunk(_chunkSize))
            {
                // The status is computed in the database. It is Draft when any line has a ShortId
                // or any line's quantity is not above zero, and Available otherwise. Three lines
                // with one at quantity 0 give 3 ≠ 2, so Draft. With no lines, 0 = 0, so Available.
                // Rows are chosen by id only, so the current status does not limit which ones are
                // rewritten. UpdatedBy is not set.
                await _db.PickTicketConsolidations
                    .Where(fc => chunk.Contains(fc.Id))
                    .ExecuteUpdateAsync(s => s
                            .SetProperty(fc => fc.Status,
                                fc =>
                                    fc.Lines.Any(l => l.ShortId != null) ||
                                    fc.Lines.Count() != fc.Lines.Count(l => l.Quantity > 0)
                                    ? PickTicketConsolidationStatus.Draft : PickTicketConsolidationStatus.Available)
                            .SetProperty(fc => fc.UpdatedDateTime, DateTime.UtcNow),
                        cancellationToken).ConfigureAwait(false);
            }

            // Success means the statements ran. Ids that match no row are not reported.
            return Result.Success;
        }
    }
}
