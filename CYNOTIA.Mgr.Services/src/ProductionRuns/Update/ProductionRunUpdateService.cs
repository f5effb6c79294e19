/*
 * Edits production runs and their lines through the _db context held by ProductionRunServiceBase,
 * returning ErrorOr results instead of throwing for expected failures. UpdateAsync writes header
 * fields only and publishes nothing. UpdateLineAsync and ReleaseAsync save first and then publish
 * a ProductionRunStateChangedEvent, so status recalculation handlers see the saved data. HoldAsync
 * sets OnHold directly without publishing. A line quantity change passes a chain of checks (open
 * work order quantity, produced quantity, then per-component consumption against the pinned BOM
 * version), and the line changes only once all of them pass.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.ProductionRuns;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.ProductionRuns.Core;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Update
{
    public class ProductionRunUpdateService(
        ManagerContext db,
        IResolveBomService resolveBomService,
        IPublisher publisher,
        ILogger<ProductionRunUpdateService> logger)
        : ProductionRunServiceBase(db), IProductionRunUpdateService
    {
        private readonly IResolveBomService _resolveBomService = resolveBomService;
        private readonly IPublisher _publisher = publisher;
        private readonly ILogger<ProductionRunUpdateService> _logger = logger;

        /// <summary>
        /// Copies sequence, notes and the five custom fields from the request over the stored
        /// values and stamps the updater with the current UTC time; no event is published, and the
        /// run's status is not touched here.
        /// </summary>
        public async Task<ErrorOr<Success>> UpdateAsync(Guid id, AddOrUpdateProductionRun data, string updatedBy, CancellationToken cancellationToken = default)
        {
            var run = await _db.ProductionRuns.FirstOrDefaultAsync(r => r.Id == id, cancellationToken).ConfigureAwait(false);
            if (run is null)
            {
                return ProductionRunErrors.NotFound;
            }

            run.Sequence = data.Sequence;
            run.Notes = data.Notes;
            run.CustomField1 = data.CustomField1;
            run.CustomField2 = data.CustomField2;
            run.CustomField3 = data.CustomField3;
            run.CustomField4 = data.CustomField4;
            run.CustomField5 = data.CustomField5;
            run.UpdatedBy = updatedBy;
            run.UpdatedDateTime = DateTime.UtcNow;

            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            return Result.Success;
        }

        /// <summary>
        /// Checks run cheapest first: the quantity floor needs no query, and the BOM resolution
        /// inside the coverage check runs last, only after the open and produced limits pass. Any
        /// failure returns before the entity is modified, so nothing is saved.
        /// </summary>
        public async Task<ErrorOr<Success>> UpdateLineAsync(Guid lineId, UpdateProductionRunLine data, string updatedBy, CancellationToken cancellationToken = default)
        {
            if (data.Quantity < 1)
            {
                return ProductionRunErrors.QuantityRequired;
            }

            var runLine = await _db.ProductionRunLines.FirstOrDefaultAsync(l => l.Id == lineId, cancellationToken).ConfigureAwait(false);
            if (runLine is null)
            {
                return ProductionRunErrors.LineNotFound;
            }

            // What remains unallocated on the linked work order line,
            // excluding this line's own current quantity (what the newly
            // requested quantity will replace).
            var workOrderLineQuantity = await _db.ItemOrderLines
                .Where(ol => ol.Id == runLine.OrderLineId)
                .Select(ol => (int?)ol.Quantity)
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false) ?? 0;

            // The int? cast with ?? 0 makes a sum over no rows come out as 0 rather than null.
            var otherLinesQuantity = await _db.ProductionRunLines
                .Where(l => l.OrderLineId == runLine.OrderLineId && l.Id != lineId)
                .SumAsync(l => (int?)l.Quantity, cancellationToken)
                .ConfigureAwait(false) ?? 0;

            // For example, a work order line of 10 with other run lines totalling 6 leaves 4 open:
            // a request of 5 fails and a request of 4 passes. If the work order line is not found,
            // its quantity counts as 0, so the open quantity is zero or negative and every request
            // of at least 1 fails.
            var openQuantity = workOrderLineQuantity - otherLinesQuantity;
            if (data.Quantity > openQuantity)
            {
                return ProductionRunErrors.LineQuantityExceedsOpen(openQuantity);
            }

            // Produced quantity is fact and can never be taken back.
            var producedQuantity = await _db.AssemblyProductions
                .Where(p => p.ProductionRunLineId == lineId)
                .SumAsync(p => (int?)p.Quantity, cancellationToken)
                .ConfigureAwait(false) ?? 0;

            // With 3 already produced, a request of 2 fails and a request of 3 passes, so a line
            // can shrink down to what has been made but not below it.
            if (data.Quantity < producedQuantity)
            {
                return ProductionRunErrors.LineQuantityBelowProduced(producedQuantity);
            }

            var coverage = await EnsureLineQuantityCoversConsumptionAsync(runLine, data.Quantity, cancellationToken)
                .ConfigureAwait(false);
            if (coverage.IsError)
            {
                return coverage.Errors;
            }

            var utcNow = DateTime.UtcNow;

            runLine.Quantity = data.Quantity;
            runLine.Notes = data.Notes;
            runLine.BgColor = data.BgColor;
            runLine.FgColor = data.FgColor;
            runLine.UpdatedBy = updatedBy;
            runLine.UpdatedDateTime = utcNow;

            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            // Publishing after SaveChangesAsync lets status recalculation handlers read the new
            // quantity.
            await _publisher.Publish(new ProductionRunStateChangedEvent(runLine.ProductionRunId, null), cancellationToken).ConfigureAwait(false);

            return Result.Success;
        }

        public async Task<ErrorOr<Success>> HoldAsync(Guid id, string updatedBy, CancellationToken cancellationToken = default)
        {
            var run = await _db.ProductionRuns.FirstOrDefaultAsync(r => r.Id == id, cancellationToken).ConfigureAwait(false);
            if (run is null)
            {
                return ProductionRunErrors.NotFound;
            }

            // Only Draft or Available runs can be held; any other status returns CannotHold.
            if (run.Status is not (ProductionRunStatus.Draft or ProductionRunStatus.Available))
            {
                return ProductionRunErrors.CannotHold;
            }

            // Unlike release, no event is published after this save, so the OnHold status is
            // written here directly.
            run.Status = ProductionRunStatus.OnHold;
            run.UpdatedBy = updatedBy;
            run.UpdatedDateTime = DateTime.UtcNow;

            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            _logger.LogInformation("Production run {ProductionRunId} put on hold.", id);

            return Result.Success;
        }

        /// <summary>
        /// Mirrors HoldAsync: a missing run gives NotFound and any status other than OnHold gives
        /// CannotRelease, and neither case writes anything.
        /// </summary>
        public async Task<ErrorOr<Success>> ReleaseAsync(Guid id, string updatedBy, CancellationToken cancellationToken = default)
        {
            var run = await _db.ProductionRuns.FirstOrDefaultAsync(r => r.Id == id, cancellationToken).ConfigureAwait(false);
            if (run is null)
            {
                return ProductionRunErrors.NotFound;
            }

            if (run.Status != ProductionRunStatus.OnHold)
            {
                return ProductionRunErrors.CannotRelease;
            }

            // Release always goes back to Draft, whatever status the run held before, and the
            // event that follows lets the recalculation move it on.
            run.Status = ProductionRunStatus.Draft;
            run.UpdatedBy = updatedBy;
            run.UpdatedDateTime = DateTime.UtcNow;

            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            // Published after the save, so handlers read the Draft status that has just been
            // stored.
            await _publisher.Publish(new ProductionRunStateChangedEvent(id, null), cancellationToken).ConfigureAwait(false);

            _logger.LogInformation("Production run {ProductionRunId} released from hold.", id);

            return Result.Success;
        }

        /// <summary>
        /// Before a line's quantity is changed, the quantity its pinned BOM
        /// version requires for the new line quantity must at least cover
        /// what is already consumed per component.
        /// </summary>
        private async Task<ErrorOr<Success>> EnsureLineQuantityCoversConsumptionAsync(
            Dom.Entities.ProductionRunLine runLine,
            int newQuantity,
            CancellationToken cancellationToken)
        {
            // A line with no pinned BOM version has nothing to check against, so any quantity
            // passes this step.
            if (runLine.SourceItemBomVersionId is not { } versionId)
            {
                return Result.Success;
            }

            // Consumption is summed per item master in the query, giving one dictionary entry per
            // consumed item.
            var consumedByItem = await _db.AssemblyConsumptions
                .Where(c => c.ProductionRunLineId == runLine.Id)
                .GroupBy(c => c.ItemMasterId)
                .Select(g => new {
                    ItemMasterId = g.Key,
                    Consumed = g.Sum(c => c.Quantity)
                })
                .ToDictionaryAsync(x => x.ItemMasterId, x => x.Consumed, cancellationToken)
                .ConfigureAwait(false);

            // With nothing consumed yet there is nothing to protect, and the BOM is never
            // resolved.
            if (consumedByItem.Count == 0)
            {
                return Result.Success;
            }

            // Resolution errors are returned unchanged, which makes UpdateLineAsync fail with
            // them.
            var resolved = await _resolveBomService.ResolveFromVersionAsync(versionId, null, DateTime.UtcNow, cancellationToken)
                .ConfigureAwait(false);
            if (resolved.IsError)
            {
                return resolved.Errors;
            }

            // Only components of the resolved BOM are checked, so consumption recorded for an item
            // that is not among them is never compared. The first failing component ends the loop
            // with an error naming that item and its consumed total.
            foreach (var component in resolved.Value.Components)
            {
                var consumed = consumedByItem.GetValueOrDefault(component.ItemMasterId);
                // Components with no consumption are skipped. For a component with a consumed
                // total of 8, the line fails when RequiredQuantity of the component's effective
                // quantity and the new line quantity comes to less than 8.
                if (consumed != 0 && RequiredQuantity(component.EffectiveQuantity, newQuantity) < consumed)
                {
                    return ProductionRunErrors.LineQuantityBelowConsumed(component.ItemMasterId, consumed);
                }
            }

            return Result.Success;
        }
    }
}
