/*
 * Brings one legacy order header into the sales-order model: it creates the sales order and pick
 * ticket when they are missing, and otherwise copies over only the fields that differ.
 * ProcessSingleOrderHeaderAsync runs the steps in order. It coalesces the detail lines, finds or
 * creates the sales order by order number, and reloads it with its lines, tags and pick tickets.
 * It then reconciles scalars, tags, lines, pick-ticket status and timestamps, shipment details and
 * the deep fulfillment graph, and each step reports whether it changed anything. All edits collect
 * on the shared DbContext and are saved in one call at the end, and state-change events go into
 * lists the caller passes in. The TagCache is shared across headers so that a tag value resolves
 * to one Tag entity.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// Returns true when anything was created or changed. A helper error returns at once, before
    /// SaveChangesAsync, so edits tracked up to that point are not saved by this call.
    /// </summary>
    private async Task<ErrorOr<bool>> ProcessSingleOrderHeaderAsync(
        OrderHeader header, string updatedBy, LotSerialCache lotSerialCache, BatchCache batchCache,
        TagCache tagCache, BundleCache bundleCache, Guid? defaultOrderProcessId, BatchOrderProcessMap batchProcessMap, Guid? defaultFacilityId,
        List<PickTicketStateChangedEvent> ptStateEvents, List<OrderFulfillmentStateChangedEvent> ofStateEvents, CancellationToken cancellationToken)
    {
        // Pack activity is read from the header's details, flags and boxes before any
        // reconciliation, then handed unchanged to ReconcileDeepGraphAsync.
        var hasPackActivity = header.OrderDetails.Any(od => od.ShippingBoxItems.Count > 0 || od.PackStatus != PackStatus.NotPacked) ||
                              header.IsPackedOrVerified ||
                              header.ShippingBoxes.Any();

        var coalescedDetailsResult = CoalesceOrderDetails(header, bundleCache);
        if (coalescedDetailsResult.IsError)
        {
            return coalescedDetailsResult.Errors;
        }
        var coalescedDetails = coalescedDetailsResult.Value;

        bool createdAny = false;

        // Only the Id is projected. The cast to Guid? makes a missing order come back as null
        // instead of Guid.Empty, and that null is what sends control into the create branch.
        var salesOrderId = await _db.SalesOrders
            .Where(so => so.OrderNumber == header.OrderNumber)
            .Select(so => (Guid?)so.Id)
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

        if (!salesOrderId.HasValue)
        {
            var effectiveProcessId = ResolveOrderProcessForHeader(header, batchCache, defaultOrderProcessId, batchProcessMap);
            var createSo = await CreateSalesOrderFromHeaderAsync(header, coalescedDetails, updatedBy, effectiveProcessId).ConfigureAwait(false);
            if (createSo.IsError)
            {
                return createSo.Errors;
            }
            salesOrderId = createSo.Value;
            createdAny = true;
        }

        // The order is reloaded even right after creation so that its lines, tags and pick tickets
        // are loaded together. AsSplitQuery runs each collection include as its own query, which
        // avoids a row product across the three collections.
        var salesOrder = await _db.SalesOrders
            .AsSplitQuery()
            .Where(so => so.Id == salesOrderId.Value)
            .Include(so => so.OrderLines)
            .Include(so => so.Tags)
            .Include(so => so.PickTickets)
                .ThenInclude(pt => pt.PickTicketLines)
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false) ?? throw new InvalidOperationException($"SalesOrder {salesOrderId.Value} not found after create/lookup.");

        // When the order has several pick tickets, the one with the lowest TicketNumber is the one
        // kept in step with the header.
        var pickTicket = salesOrder.PickTickets
            .OrderBy(pt => pt.TicketNumber)
            .FirstOrDefault();

        if (pickTicket is null)
        {
            var createPt = await CreatePickTicketForSalesOrderAsync(salesOrderId.Value, updatedBy, cancellationToken).ConfigureAwait(false);
            if (createPt.IsError)
            {
                return createPt.Errors;
            }
            pickTicket = createPt.Value;
            createdAny = true;
        }

        // The default facility only fills an empty slot; a facility already set on the ticket is
        // never replaced.
        if (defaultFacilityId.HasValue && pickTicket.FacilityId is null)
        {
            pickTicket.FacilityId = defaultFacilityId.Value;
        }

        // This may be null when the order has no fulfillable consolidation yet; the deep-graph
        // step receives whatever is found.
        var consolidation = await _db.PickTicketConsolidations
            .OfType<FulfillableConsolidation>()
            .Include(c => c.Lines)
            .Include(c => c.OrderFulfillments)
            .Where(c => c.OrderId == salesOrderId.Value)
            .OrderBy(c => c.ConsolidationNumber)
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

        // Compound |= on bool does not short-circuit, so every reconcile call below runs even
        // after an earlier one has reported drift.
        var drift = ReconcileSalesOrderScalars(header, salesOrder, updatedBy);
        drift |= ReconcileSalesOrderTags(header, salesOrder, tagCache, updatedBy);
        drift |= ReconcileOrderLines(coalescedDetails, salesOrder, updatedBy);
        drift |= ReconcileLegacyDetailStatuses(header);

        var ptStatusChanged = false;
        // The status change is tracked separately from drift because it alone, apart from
        // creation, decides whether a pick-ticket event is raised.
        var desiredPtStatus = DerivePickTicketStatus(header);
        if (pickTicket.Status != desiredPtStatus)
        {
            pickTicket.Status = desiredPtStatus;
            pickTicket.UpdatedBy = updatedBy;
            pickTicket.UpdatedDateTime = DateTime.UtcNow;
            drift = true;
            ptStatusChanged = true;
        }

        // Nullable DateTime comparison treats two nulls as equal. A date that the header has
        // cleared therefore clears the ticket's value and counts as drift.
        if (pickTicket.InProgressUtc != header.InProcessDateTime)
        {
            pickTicket.InProgressUtc = header.InProcessDateTime;
            pickTicket.UpdatedBy = updatedBy;
            pickTicket.UpdatedDateTime = DateTime.UtcNow;
            drift = true;
        }
        if (pickTicket.CompletedUtc != header.CompletedDateTime)
        {
            pickTicket.CompletedUtc = header.CompletedDateTime;
            pickTicket.UpdatedBy = updatedBy;
            pickTicket.UpdatedDateTime = DateTime.UtcNow;
            drift = true;
        }
        if (salesOrder.ShippedUtc != header.ShippedDateTime)
        {
            salesOrder.ShippedUtc = header.ShippedDateTime;
            salesOrder.UpdatedBy = updatedBy;
            salesOrder.UpdatedDateTime = DateTime.UtcNow;
            drift = true;
        }
        drift |= await ReconcileSalesOrderShipmentDetailsAsync(header, salesOrder, updatedBy, cancellationToken).ConfigureAwait(false);

        var coalescedForStatus = CoalesceForStatus(header);
        // Maps each order line's Id to its LineNumber; the Ids are unique keys, so ToDictionary
        // cannot meet a duplicate here.
        var orderLinesByExternalId = salesOrder.OrderLines.ToDictionary(ol => ol.Id, ol => ol.LineNumber);

        var deepGraphResult = await ReconcileDeepGraphAsync(
            header, coalescedForStatus, orderLinesByExternalId, pickTicket, consolidation, hasPackActivity,
            updatedBy, lotSerialCache, batchCache, cancellationToken).ConfigureAwait(false);
        if (deepGraphResult.IsError)
        {
            return deepGraphResult.Errors;
        }

        var result = deepGraphResult.Value;
        drift |= result.Drift;
        // A consolidation built by the deep-graph step counts as creation, so it forces both the
        // save and the state events.
        if (result.ConsolidationCreated)
        {
            createdAny = true;
        }
        var of = result.OrderFulfillment;
        var ofStatusChanged = result.OfStatusChanged;

        // A backfill that added print messages counts as both creation and drift.
        if (await BackfillLegacyPrintMessagesForHeaderAsync(header, of, updatedBy, cancellationToken).ConfigureAwait(false))
        {
            createdAny = true;
            drift = true;
        }

        // This is the single save point, so an unchanged header costs no database write.
        if (drift || createdAny)
        {
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        // A newly created record raises its event even when its status did not change, so new
        // tickets and fulfillments are always announced.
        if (ptStatusChanged || createdAny)
        {
            ptStateEvents.Add(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId));
        }
        // No fulfillment event is raised when the deep-graph step returned no order fulfillment.
        if (of is not null && (ofStatusChanged || createdAny))
        {
            ofStateEvents.Add(new OrderFulfillmentStateChangedEvent(of.Id, of.OrderId));
        }

        return createdAny || drift;
    }

    #region OrderHeader reconciliation helpers

    /// <summary>
    /// Copies each differing header field onto the order (a null legacy text goes in as empty where
    /// the order's column takes no null). Update stamps are written only when at least one field
    /// changed.
    /// </summary>
    private static bool ReconcileSalesOrderScalars(OrderHeader header, SalesOrder so, string updatedBy)
    {
        bool changed = false;

        if (so.Sequence != header.Sequence) { so.Sequence = header.Sequence; changed = true; }
        // The comparison uses the coalesced value, so a null header field against an empty order
        // field is equal and does not register a change on every run.
        if (so.Notes != (header.Notes ?? string.Empty)) { so.Notes = header.Notes ?? string.Empty; changed = true; }
        if (so.ExternalId != (header.ExternalId ?? string.Empty)) { so.ExternalId = header.ExternalId ?? string.Empty; changed = true; }
        if (so.ExternalSystem != (header.HostSystem ?? string.Empty)) { so.ExternalSystem = header.HostSystem ?? string.Empty; changed = true; }
        if (so.SalesChannel != header.SalesChannel) { so.SalesChannel = header.SalesChannel; changed = true; }
        if (so.Barcode != (header.Barcode ?? string.Empty)) { so.Barcode = header.Barcode ?? string.Empty; changed = true; }
        if (so.PlacedUtc != header.CreateDateTime) { so.PlacedUtc = header.CreateDateTime; changed = true; }
        if (so.ShipByUtc != header.ShipByDateTime) { so.ShipByUtc = header.ShipByDateTime; changed = true; }

        if (so.CustomField1 != (header.CustomField1 ?? string.Empty)) { so.CustomField1 = header.CustomField1 ?? string.Empty; changed = true; }
        if (so.CustomField2 != (header.CustomField2 ?? string.Empty)) { so.CustomField2 = header.CustomField2 ?? string.Empty; changed = true; }
        if (so.CustomField3 != (header.CustomField3 ?? string.Empty)) { so.CustomField3 = header.CustomField3 ?? string.Empty; changed = true; }
        if (so.CustomField4 != (header.CustomField4 ?? string.Empty)) { so.CustomField4 = header.CustomField4 ?? string.Empty; changed = true; }
        // CustomField5 is compared and copied directly, without the empty-string coalescing the
        // other custom fields get.
        if (so.CustomField5 != header.CustomField5) { so.CustomField5 = header.CustomField5; changed = true; }

        // The update stamps below depend on this single flag, so a header that matches in every
        // field leaves UpdatedDateTime as it was.
        if (so.ClientId != header.ClientId) { so.ClientId = header.ClientId; changed = true; }

        if (changed)
        {
            so.UpdatedBy = updatedBy;
            so.UpdatedDateTime = DateTime.UtcNow;
        }

        return changed;
    }

    // The transition-derived tag set on the sales order mirrors the tags built from the
    // order header; tags with other prefixes are left untouched.
    private bool ReconcileSalesOrderTags(OrderHeader header, SalesOrder so, TagCache tagCache, string updatedBy)
    {
        // Value-based rebuild. For each desired tag value, if so.Tags already references a
        // Tag with that value, it is reused as is. Otherwise the local ChangeTracker is
        // consulted first, then the batch-level tag cache, and on a miss a new Tag is
        // created. Transition-derived tags that are no longer desired are removed.
        var desiredValues = BuildTagsFromHeader(header).ToHashSet(StringComparer.Ordinal);
        // Only tags with a transition prefix are candidates for removal. The dictionary assumes no
        // two such tags on the order share a value, since ToDictionary throws on a duplicate key.
        var existingTags = so.Tags.Where(t => IsTransitionDerivedTag(t.Value)).ToList();
        var existingByValue = existingTags.ToDictionary(t => t.Value, StringComparer.Ordinal);

        bool changed = false;

        // Values already linked to the order are skipped. For example, desired {V1} against
        // existing {V0} adds V1 here, and V0 is removed in the loop below.
        foreach (var value in desiredValues.Where(v => !existingByValue.ContainsKey(v)))
        {
            // Reuse a tracked or cached Tag with this value before allocating a new one,
            // so no duplicate-value row is inserted.
            var tagValue = value;
            // The Local view also holds tags added earlier in this context, for example by a
            // previous header in the same batch, so they are reused before they are saved.
            var trackerTag = _db.Tags.Local.FirstOrDefault(t => t.Value == tagValue);
            if (trackerTag is null && tagCache.TryGet(tagValue, out var cachedTag))
            {
                // The cached tag is attached so EF tracks it as an existing entity and does not
                // insert it a second time.
                _db.Tags.Attach(cachedTag);
                trackerTag = cachedTag;
            }

            if (trackerTag is null)
            {
                trackerTag = new Tag { Value = tagValue, UpdatedBy = updatedBy };
                _db.Tags.Add(trackerTag);
                // A new tag is added to the cache so later headers that ask for the same value
                // reuse this entity.
                tagCache.Add(trackerTag);
            }

            so.Tags.Add(trackerTag);
            changed = true;
        }

        foreach (var stale in existingTags.Where(t => !desiredValues.Contains(t.Value)))
        {
            // Removal only unlinks the tag from this order's collection; other orders that use the
            // same tag are not touched by this loop.
            so.Tags.Remove(stale);
            changed = true;
        }

        if (changed)
        {
            so.UpdatedBy = updatedBy;
            so.UpdatedDateTime = DateTime.UtcNow;
        }

        return changed;
    }

    // Prefixes of the tags owned by the header projection; ReconcileSalesOrderTags only
    // considers and removes tags carrying one of these prefixes.
    private static bool IsTransitionDerivedTag(string value)
    {
        // A null or empty value is never treated as transition-derived, so such a tag is kept.
        if (string.IsNullOrEmpty(value)) return false;
        return value.StartsWith(_vendorNameTagPrefix, StringComparison.Ordinal)
            || value.StartsWith(_eCommerceShopTagPrefix, StringComparison.Ordinal)
            || value.StartsWith(_internalNotesTagPrefix, StringComparison.Ordinal)
            || value.StartsWith(_giftMessageTagPrefix, StringComparison.Ordinal)
            || value.StartsWith(_systemDefinedFieldTagPrefix, StringComparison.Ordinal)
            || value.StartsWith(_integrationStatusTagPrefix, StringComparison.Ordinal);
    }

    #endregion
}
