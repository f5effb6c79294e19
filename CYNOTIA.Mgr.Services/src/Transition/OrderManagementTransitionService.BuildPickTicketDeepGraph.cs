using ErrorOr;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    #region Public Methods

    /// <summary>
    /// Builds the complete provenance graph of a pick ticket:
    /// Consolidation, lines, OrderFulfillment, Packs, Picks and ShippingPackages.
    /// Mutates every entity to the pick ticket state and recalculates the statuses.
    /// </summary>
    /// <param name="hasPackActivity">
    /// True when the pick ticket has pack activity, which routes the
    /// graph through Consolidation, the fulfillment set and Packs.
    /// </param>
    /// <param name="consolidation">
    /// An existing consolidation to rehydrate. When
    /// null and pack activity is present, one is created via EnsureConsolidationAndFulfillmentAsync.
    /// </param>
    /// <param name="coalescedDetails">
    /// The pick ticket's order details.
    /// </param>
    public async Task<ErrorOr<DeepGraphResult>> BuildPickTicketDeepGraphAsync(
        IReadOnlyList<OrderDetail> coalescedDetails,
        IReadOnlyDictionary<Guid, int> orderLineNumberById,
        PickTicket pickTicket,
        OrderHeader? header,
        bool hasPackActivity,
        FulfillableConsolidation? consolidation,
        string updatedBy,
        BatchCache batchCache,
        LotSerialCache lotSerialCache,
        CancellationToken cancellationToken)
    {
        var result = new DeepGraphResult();
        // Combined with |= throughout, so a reconciler that reports no change never clears a
        // change found earlier.
        var drift = false;

        // Pick ticket line ids mapped to the order line numbers of their details.
        var ptLineByDetailId = pickTicket?.PickTicketLines
            .ToDictionary(l => l.Id, pl => orderLineNumberById[pl.OrderLineId])
            ?? [];

        // Step 3: quantities reconcile before persist.
        if (pickTicket is not null)
        {
            // Header fields reconcile before quantities.
            drift |= OrderManagementTransitionService.ReconcileBatch(header!, pickTicket, batchCache, updatedBy);
            drift |= OrderManagementTransitionService.ReconcileCartCompartment(header!, pickTicket, updatedBy);
            drift |= OrderManagementTransitionService.ReconcileCartType(header!, pickTicket, updatedBy);

            drift |= await ReconcilePicksAsync(coalescedDetails, orderLineNumberById, pickTicket, updatedBy, lotSerialCache, cancellationToken).ConfigureAwait(false);
            drift |= await ReconcilePickShortsAsync(
                   coalescedDetails, orderLineNumberById, pickTicket, updatedBy, cancellationToken).ConfigureAwait(false);

            if (drift)
            {
                // Saved before the consolidation step, so anything below that reads the pick
                // ticket by id from the database sees the reconciled picks and shorts. Errors
                // returned later do not undo this save.
                await _dbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                result.Drift = true;
            }
        }

        #region Step 4: Ensure the three-way consolidation + fulfillment set

        // A consolidation is created only when none was passed in. One passed in is reused as is,
        // and if it is Cancelled or Completed the projection below is skipped.
        if (hasPackActivity && consolidation is null && pickTicket is not null)
        {
            var ensureResult = await this.EnsureConsolidationAndFulfillmentAsync(pickTicket, updatedBy, cancellationToken).ConfigureAwait(false);
            if (ensureResult.IsError)
            {
                return ensureResult.Errors;
            }
            consolidation = ensureResult.Value;
            result.ConsolidationCreated = true;
            drift = true;
        }

        // Projection runs whenever there is a non-cancelled, non-completed
        // consolidation to project from.
        if (consolidation is not null &&
            pickTicket is not null &&
            consolidation.Status is not (PickTicketConsolidationStatus.Cancelled or
                                         PickTicketConsolidationStatus.Completed))
        {
            var projectResult = await this._consolidationCommandService.ProjectFromPickTicketAsync(
                pickTicket.Id, cancellationToken).ConfigureAwait(false);
            if (projectResult.IsError)
            {
                return projectResult.Errors;
            }

            var projection = projectResult.Value;
            if (projection.LinesAdded > 0 || projection.LinesUpdated > 0)
            {
                // Reloads the tracked Lines collection so that line-status and pack reconciliation
                // see the rows the projection added or updated, not the earlier in-memory set.
                await this._dbContext.Entry(consolidation).Collection(c => c.Lines).LoadAsync(cancellationToken).ConfigureAwait(false);
                drift = true;
            }
        }

        // OrderDetail line statuses.
        drift |= this.ReconcileLineStatuses(coalescedDetails, orderLineNumberById, pickTicket!, consolidation, header!.PackedVerifiedDateTime, updatedBy);

        #endregion

        #region Pick-area staging: ShippingPackages and Packs

        // Only the fulfillment with the lowest FulfillmentNumber is staged. With no consolidation,
        // or none with fulfillments, this is null and all staging and fulfillment recalculation is
        // skipped.
        var fulfillment = consolidation?.OrderFulfillments.OrderBy(of => of.FulfillmentNumber).FirstOrDefault();

        if (fulfillment is not null)
        {
            var shippingPackageDriftFlag = await this.ReconcileFulfillmentShipmentDetailsAsync(header!, fulfillment, updatedBy, cancellationToken).ConfigureAwait(false);
            drift |= shippingPackageDriftFlag;

            // With no pick ticket the line map is empty.
            shippingPackageDriftFlag = await this.ReconcileShippingPackagesAsync(header!, coalescedDetails, ptLineByDetailId, consolidation, fulfillment, updatedBy, cancellationToken).ConfigureAwait(false);
            drift |= shippingPackageDriftFlag;

            #region Step 9: Reconcile packs

            var packsDriftFlag = await this.ReconcilePacksAsync(header!, ptLineByDetailId, consolidation, lotSerialCache, updatedBy, cancellationToken).ConfigureAwait(false);
            drift |= packsDriftFlag;

            # endregion

            // Step 3b: reconcile pack shorts after the packs sync.
            var packShortsDriftFlag = await this.ReconcilePackShortsAsync(coalescedDetails, ptLineByDetailId, consolidation, updatedBy, cancellationToken).ConfigureAwait(false);
            drift |= packShortsDriftFlag;

            // Saving and consolidation status recalculation happen only when packs changed. Drift
            // from shipment details, packages or pack shorts alone does not trigger them here.
            if (packsDriftFlag)
            {
                await this._dbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                // Non-null here because the fulfillment was taken from this consolidation.
                var statusResult = await this._consolidationCommandService.RecalculateStatusAsync(consolidation!.Id, cancellationToken).ConfigureAwait(false);
                if (statusResult.IsError)
                {
                    return statusResult.Errors;
                }
            }
        }

        // Step 9b: bring the fulfillment to its derived status and report
        // whether the status changed.
        if (fulfillment is not null)
        {
            // Captured so a status change made by the recalculation counts as drift and is
            // reported on its own.
            var statusBeforeRecalculation = fulfillment.Status;
            var recalculationResult = await this._orderFulfillmentCommandService.RecalculateAllStatusesAsync(fulfillment.Id).ConfigureAwait(false);
            if (recalculationResult.IsError)
            {
                return recalculationResult.Errors;
            }
            if (fulfillment.Status != statusBeforeRecalculation)
            {
                drift = true;
                result.OfStatusChanged = true;
            }
        }

        #endregion

        // Overwrites the flag set after the first save. By now drift also covers consolidation
        // creation, projection, staging and status changes.
        result.Drift = drift;
        result.Consolidation = consolidation;
        result.OrderFulfillment = fulfillment;
        return result;
    }

    #endregion
}
