/*
 * Keeps derived shipping, pack and print records in step with an order header's current data. Two
 * entry points copy the header's ShippingInfo row onto a ShipmentDetails record owned by a sales
 * order or by a fulfillment, creating that record and its destination ShippingAddress when absent,
 * and each reports whether anything changed. ReconcilePacksAsync maps the header's shipping box
 * items to consolidation lines and adds or removes Pack rows so the two agree. The backfill path
 * turns unstamped PrintMessage rows into new Document and PrintJob pairs. Apart from the immediate
 * saves that give new records their keys, changes stay tracked in the shared _db context and are
 * not saved here.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.ZZZLegacy.Helpers;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// Service for orchestrating complex business processes related to order management.
/// </summary>
public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// Reconciles a <see cref="SalesOrder"/>'s extended
    /// <see cref="ShipmentDetails"/> record against the header's current
    /// <c>OrderHeader.ShippingInfoId</c>.
    /// </summary>
    private async Task<bool> ReconcileSalesOrderShipmentDetailsAsync(
        OrderHeader header,
        SalesOrder salesOrder,
        string updatedBy,
        CancellationToken cancellationToken)
    {
        // No shipping info on the header means there is nothing to copy from, so the record is
        // left as it is and false reports no change.
        if (!header.ShippingInfoId.HasValue) { return false; }

        ShippingInfo? info = await _db.ShippingInfos
            .FirstOrDefaultAsync(si => si.Id == header.ShippingInfoId!.Value, cancellationToken)
            .ConfigureAwait(false);
        // A ShippingInfoId that matches no row is treated the same as no id, and no details record
        // is created.
        if (info is null) { return false; }

        bool drift = false;
        ShipmentDetails details;

        // First reconciliation for this sales order: an empty details record is created here, and
        // the apply step below fills it from the shipping info.
        if (!salesOrder.ShipmentDetailsId.HasValue)
        {
            details = new ShipmentDetails { UpdatedBy = updatedBy };
            _db.ShipmentDetails.Add(details);
            // Saved at once so the new row has its key before it is linked; this save also writes
            // any other changes the context is already tracking.
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            salesOrder.ShipmentDetailsId = details.Id;
            salesOrder.UpdatedBy = updatedBy;
            salesOrder.UpdatedDateTime = DateTime.UtcNow;
            // Linking a new record counts as a change even when every copied field later turns out
            // to match.
            drift = true;
        }
        else
        {
            // FirstAsync throws when the linked id matches no row, so a broken link ends in an
            // exception rather than a new record.
            details = await _db.ShipmentDetails
                .FirstAsync(sd => sd.Id == salesOrder.ShipmentDetailsId!.Value, cancellationToken)
                .ConfigureAwait(false);
        }

        // Combined with |= so a change from creating the link is kept even when the field copy
        // finds nothing to update.
        drift |= await ApplyShippingInfoToShipmentDetailsAsync(
            info, details, updatedBy, cancellationToken).ConfigureAwait(false);

        return drift;
    }

    /// <summary>
    /// Reconciles a <see cref="OrderFulfillment"/>'s extended
    /// <see cref="ShipmentDetails"/> record against the header's current
    /// <c>OrderHeader.ShippingInfoId</c>.
    /// </summary>
    private async Task<bool> ReconcileFulfillmentShipmentDetailsAsync(
        OrderHeader header,
        OrderFulfillment of,
        string updatedBy,
        CancellationToken cancellationToken)
    {
        // Same guards and flow as the sales-order version; only the owner that stores the
        // ShipmentDetailsId link differs.
        if (!header.ShippingInfoId.HasValue) { return false; }

        ShippingInfo? info = await _db.ShippingInfos
            .FirstOrDefaultAsync(si => si.Id == header.ShippingInfoId!.Value, cancellationToken)
            .ConfigureAwait(false);
        if (info is null) { return false; }

        bool drift = false;
        ShipmentDetails details;

        if (!of.ShipmentDetailsId.HasValue)
        {
            details = new ShipmentDetails { UpdatedBy = updatedBy };
            _db.ShipmentDetails.Add(details);
            // Saved at once so details.Id can be stored on the fulfillment; any other pending
            // changes in the context are written too.
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            of.ShipmentDetailsId = details.Id;
            of.UpdatedBy = updatedBy;
            of.UpdatedDateTime = DateTime.UtcNow;
            drift = true;
        }
        else
        {
            details = await _db.ShipmentDetails
                .FirstAsync(sd => sd.Id == of.ShipmentDetailsId!.Value, cancellationToken)
                .ConfigureAwait(false);
        }

        drift |= await ApplyShippingInfoToShipmentDetailsAsync(
            info, details, updatedBy, cancellationToken).ConfigureAwait(false);

        return drift;
    }

    /// <summary>
    /// Copies each shipping field from info onto details, setting a field only when its value
    /// differs, and returns true if any field or the destination address changed.
    /// </summary>
    private async Task<bool> ApplyShippingInfoToShipmentDetailsAsync(
        ShippingInfo info,
        ShipmentDetails details,
        string updatedBy,
        CancellationToken cancellationToken)
    {
        bool drift = false;

        // The type and status are compared by their mapped values, not the raw values on info.
        ShipmentType desiredShipmentType = MapShipmentType(info.ShipmentType);
        ShipmentStatus desiredShipmentStatus = MapShipmentStatus(info.ShipmentStatus);

        if (details.ShipmentType != desiredShipmentType) { details.ShipmentType = desiredShipmentType; drift = true; }
        if (details.ShipmentStatus != desiredShipmentStatus) { details.ShipmentStatus = desiredShipmentStatus; drift = true; }

        if (details.ShippingCarrier != info.ShippingCarrier) { details.ShippingCarrier = info.ShippingCarrier; drift = true; }
        if (details.ShippingService != info.ShippingService) { details.ShippingService = info.ShippingService; drift = true; }
        if (details.ShipMethod != info.ShipMethod) { details.ShipMethod = info.ShipMethod; drift = true; }
        if (details.SignatureRequired != info.SignatureRequired) { details.SignatureRequired = info.SignatureRequired; drift = true; }
        if (details.RequireHazardousShipping != info.RequireHazardousShipping) { details.RequireHazardousShipping = info.RequireHazardousShipping; drift = true; }
        // details.TrackingNumber is fed from SingleBoxTrackingNumber on info.
        if (details.TrackingNumber != info.SingleBoxTrackingNumber) { details.TrackingNumber = info.SingleBoxTrackingNumber; drift = true; }
        if (details.BOLNumber != info.BOLNumber) { details.BOLNumber = info.BOLNumber; drift = true; }
        if (details.ProNumber != info.ProNumber) { details.ProNumber = info.ProNumber; drift = true; }
        if (details.StopNumber != info.StopNumber) { details.StopNumber = info.StopNumber; drift = true; }
        if (details.ShippedUtc != info.ShippedDateTime) { details.ShippedUtc = info.ShippedDateTime; drift = true; }
        if (details.TotalShippingCost != info.TotalShippingCost) { details.TotalShippingCost = info.TotalShippingCost; drift = true; }
        if (details.ShippingNotes != info.ShippingNotes) { details.ShippingNotes = info.ShippingNotes; drift = true; }

        // Address reconciliation runs even when no shipping field changed, and its result feeds
        // the same audit stamp below.
        drift |= await ReconcileToAddressAsync(info, details, updatedBy, cancellationToken).ConfigureAwait(false);

        // Audit fields on details are touched only when something changed, so a repeat call with
        // identical data leaves details unmodified.
        if (drift)
        {
            details.UpdatedBy = updatedBy;
            details.UpdatedDateTime = DateTime.UtcNow;
        }

        return drift;
    }

    /// <summary>
    /// Keeps the ShippingAddress behind details.ToAddressId equal to the address fields on info,
    /// creating one when the link is empty; returns true when it created or edited the address.
    /// </summary>
    private async Task<bool> ReconcileToAddressAsync(
        ShippingInfo info,
        ShipmentDetails details,
        string updatedBy,
        CancellationToken cancellationToken)
    {
        // No address linked yet: a new one is built from the address, contact and validation
        // fields of info.
        if (!details.ToAddressId.HasValue)
        {
            ShippingAddress address = new()
            {
                Addressee = info.Addressee,
                Company = info.Company,
                Street1 = info.Street1,
                Street2 = info.Street2,
                Street3 = info.Street3,
                City = info.City,
                State = info.State,
                PostalCode = info.PostalCode,
                Country = info.Country,
                Phone = info.Phone,
                Email = info.Email,
                ResidentialAddress = info.ResidentialAddress,
                ValidationStatus = info.AddressValidationStatus,
                ValidationMessage = info.AddressValidationMessage,
                UpdatedBy = updatedBy
            };
            _db.ShippingAddresses.Add(address);
            // Saved at once, as with the details record, so the new key exists before ToAddressId
            // is set.
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            details.ToAddressId = address.Id;
            // Creation is reported as a change, which makes the caller stamp the audit fields on
            // details for the new link.
            return true;
        }

        // FirstAsync throws when ToAddressId points at no row.
        ShippingAddress existing = await _db.ShippingAddresses
            .FirstAsync(a => a.Id == details.ToAddressId!.Value, cancellationToken)
            .ConfigureAwait(false);

        bool dirty = false;

        if (existing.Addressee != info.Addressee) { existing.Addressee = info.Addressee; dirty = true; }
        if (existing.Company != info.Company) { existing.Company = info.Company; dirty = true; }
        if (existing.Street1 != info.Street1) { existing.Street1 = info.Street1; dirty = true; }
        if (existing.Street2 != info.Street2) { existing.Street2 = info.Street2; dirty = true; }
        if (existing.Street3 != info.Street3) { existing.Street3 = info.Street3; dirty = true; }
        if (existing.City != info.City) { existing.City = info.City; dirty = true; }
        if (existing.State != info.State) { existing.State = info.State; dirty = true; }
        if (existing.PostalCode != info.PostalCode) { existing.PostalCode = info.PostalCode; dirty = true; }
        if (existing.Country != info.Country) { existing.Country = info.Country; dirty = true; }
        if (existing.Phone != info.Phone) { existing.Phone = info.Phone; dirty = true; }
        if (existing.Email != info.Email) { existing.Email = info.Email; dirty = true; }
        if (existing.ResidentialAddress != info.ResidentialAddress) { existing.ResidentialAddress = info.ResidentialAddress; dirty = true; }
        if (existing.ValidationStatus != info.AddressValidationStatus) { existing.ValidationStatus = info.AddressValidationStatus; dirty = true; }
        if (existing.ValidationMessage != info.AddressValidationMessage) { existing.ValidationMessage = info.AddressValidationMessage; dirty = true; }

        // The address audit stamp changes only when at least one field was overwritten.
        if (dirty)
        {
            existing.UpdatedBy = updatedBy;
            existing.UpdatedDateTime = DateTime.UtcNow;
        }

        return dirty;
    }

    /// <summary>
    /// Reconciles the <see cref="Pack"/> rows of each
    /// <see cref="FulfillableConsolidationLine"/> against the header's
    /// <see cref="ShippingBoxItem"/>s: a pack is added for every box item
    /// without a matching pack (same quantity, lot and serial), and packs
    /// left without a matching box item are removed.
    /// </summary>
    /// <returns><c>true</c> when any pack was added or removed.</returns>
    private async Task<bool> ReconcilePacksAsync(
        OrderHeader header,
        IReadOnlyDictionary<Guid, int> orderLineNumberByPtlId,
        FulfillableConsolidation consolidation,
        LotSerialCache lotSerialCache,
        string updatedBy,
        CancellationToken cancellationToken)
    {
        bool drift = false;
        // Captured once so every pack added in this call shares the same created and updated time.
        DateTime now = DateTime.UtcNow;

        // Build a lookup from (OrderLineNumber, ItemMasterId) -> existing
        // consolidation line.
        Dictionary<(int OrderLineNumber, int? ItemMasterId), FulfillableConsolidationLine> consolidationLineByKey =
            BuildLineLookup(
                consolidation.Lines.OfType<FulfillableConsolidationLine>(),
                (l) => (orderLineNumberByPtlId.GetValueOrDefault(l.PickTicketLineId, l.LineNumber), (int?)l.ItemMasterId),
                nameof(FulfillableConsolidationLine),
                consolidation.Id);

        // Links each header order detail Id to its consolidation line by (LineNumber,
        // ItemMasterId). On the consolidation side the line number is the order line mapped from
        // PickTicketLineId, or the line's own LineNumber when that pick ticket line is not in
        // orderLineNumberByPtlId. Order details with no matching line are left out, and their box
        // items are skipped below.
        Dictionary<int, FulfillableConsolidationLine> linkedConsolidationLineByHeaderLineId =
            header.OrderDetails
                .Where(od => consolidationLineByKey.ContainsKey((od.LineNumber, od.ItemMasterId)))
                .ToDictionary(
                    od => od.Id,
                    od => consolidationLineByKey[(od.LineNumber, od.ItemMasterId)]);

        // Groups box items from every box by consolidation line, so items of one line packed in
        // several boxes end up in the same list.
        Dictionary<Guid, List<ShippingBoxItem>> expectedByConsolidationLine = new();
        foreach (ShippingBox box in header.ShippingBoxes)
        {
            foreach (ShippingBoxItem boxItem in box.ShippingBoxItems)
            {
                if (!linkedConsolidationLineByHeaderLineId.TryGetValue(boxItem.OrderDetailId, out FulfillableConsolidationLine? consLine)) { continue; }
                List<ShippingBoxItem>? list = expectedByConsolidationLine.GetValueOrDefault(consLine.Id);
                if (list is null) { list = new List<ShippingBoxItem>(); expectedByConsolidationLine[consLine.Id] = list; }
                list.Add(boxItem);
            }
        }

        List<Guid> consolidationLineIds = consolidation.Lines.OfType<FulfillableConsolidationLine>().Select(l => l.Id).ToList();
        // Existing packs for all lines of this consolidation are loaded in one query and grouped
        // by line.
        Dictionary<Guid, List<Pack>> existingPacksByConsolidationLine =
            (await _db.Packs.Where(p => consolidationLineIds.Contains(p.FulfillableConsolidationLineId)).ToListAsync(cancellationToken).ConfigureAwait(false))
                .GroupBy(p => p.FulfillableConsolidationLineId)
                .ToDictionary(g => g.Key, g => g.ToList());

        // Each consolidation line is reconciled on its own; a line with no box items gets an empty
        // expected list, so all of its existing packs are removed.
        foreach (Guid cLineId in consolidationLineIds)
        {
            List<ShippingBoxItem> expectedFromBoxes =
                expectedByConsolidationLine.TryGetValue(cLineId, out List<ShippingBoxItem>? exp)
                    ? exp
                    : new List<ShippingBoxItem>();
            List<Pack> existing = existingPacksByConsolidationLine.TryGetValue(cLineId, out List<Pack>? ex) ? ex : new List<Pack>();

            HashSet<Guid> matchedPackIds = new();
            foreach (ShippingBoxItem item in expectedFromBoxes)
            {
                // Lot and serial numbers become ids through the cache; an empty number, or one
                // missing from the cache, yields null, which then matches only packs with no lot
                // or no serial.
                int? lotId = !string.IsNullOrEmpty(item.LotNumber)
                             && lotSerialCache.LotsByNumber.TryGetValue(item.LotNumber, out int lot)
                    ? lot
                    : null;
                int? serialId = !string.IsNullOrEmpty(item.SerialNumber)
                                && lotSerialCache.SerialsByNumber.TryGetValue(item.SerialNumber, out int serial)
                    ? serial
                    : null;

                // Greedy one-to-one matching: a pack already claimed by an earlier box item cannot
                // be claimed again. With two box items of quantity 5 and the same lot against one
                // such pack, the first item claims it and the second creates a new pack.
                Pack? match = existing.FirstOrDefault(p =>
                    !matchedPackIds.Contains(p.Id)
                    && p.Quantity == item.Quantity
                    && p.LotId == lotId
                    && p.SerialId == serialId);

                if (match is not null)
                {
                    matchedPackIds.Add(match.Id);
                    continue;
                }

                // New packs are only added to the context here, with an empty LpnNumber; this
                // method does not save them.
                _db.Packs.Add(new Pack
                {
                    FulfillableConsolidationLineId = cLineId,
                    Quantity = item.Quantity,
                    LpnNumber = string.Empty,
                    LotId = lotId,
                    SerialId = serialId,
                    UpdatedBy = updatedBy,
                    UpdatedDateTime = now,
                    CreatedDateTime = now
                });
                drift = true;
            }

            // Every pack that no box item claimed is removed, so the pack count for the line ends
            // up equal to its box item count.
            foreach (Pack stalePack in existing.Where(p => !matchedPackIds.Contains(p.Id)))
            {
                _db.Packs.Remove(stalePack);
                drift = true;
            }
        }

        return drift;
    }

    /// <summary>
    /// One-time best-effort data repair for older fulfillments that have a
    /// non-empty <c>PrintMessages</c> collection but predate the
    /// <c>PrintJobs</c> / <c>Documents</c> envelope. Each unviewable message is
    /// translated in place via
    /// <see cref="LegacyPrintMessagePrintJobTranslator.ApplyToPrintJob"/> into a
    /// fresh <see cref="PrintJob"/> + <see cref="Document"/> pair, and its
    /// <see cref="PrintMessage.SourcePrintJobId"/> is stamped so the same row
    /// is not re-processed. Idempotent: subsequent calls find no un-stamped
    /// messages and short-circuit.
    /// </summary>
    private async Task<bool> BackfillLegacyPrintMessagesForHeaderAsync(OrderHeader header, OrderFulfillment? fulfillment, string? updatedBy, CancellationToken cancellationToken)
    {
        // Skipped without a fulfillment, since the new documents take its Id, and also when
        // ShippingInfoId is 0 or the header is past the age cutoff.
        if (fulfillment is null) { return false; }
        if (header.ShippingInfoId == 0) { return false; }
        if (IsHeaderTooOldForPrintMessageBackfill(header)) { return false; }

        // Messages are selected by the header's ShippingInfoId and a null SourcePrintJobId; the
        // stamp set in the materialize step keeps a message from being selected again once changes
        // are saved.
        List<PrintMessage> unviewable = await _db.PrintMessages
            .Where(pm => pm.ShippingInfoId == header.ShippingInfoId
                      && pm.SourcePrintJobId == null)
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        if (unviewable.Count == 0) { return false; }

        // Messages are handled one after another; each uploads its data and resolves its station
        // and purpose before the next one starts.
        foreach (PrintMessage pm in unviewable)
        {
            await MaterializePrintJobAndDocumentForPrintMessageAsync(pm, fulfillment, updatedBy, cancellationToken).ConfigureAwait(false);
        }

        // True means new Document and PrintJob rows are tracked; nothing in this method saves
        // them.
        return true;
    }

    /// <summary>
    /// Cutoff guard for the PrintMessage backfill path. Skips any header whose
    /// <see cref="OrderHeader.CompletedDateTime"/> or
    /// <see cref="OrderHeader.PackedVerifiedDateTime"/> is more than 30 days old.
    /// </summary>
    private static bool IsHeaderTooOldForPrintMessageBackfill(OrderHeader header)
    {
        const int BackfillCutoffDays = 30;

        // Example: with a 30-day cutoff, a header completed 45 days ago is too old and one
        // completed 10 days ago passes. Either date alone being older than the cutoff is enough,
        // and a missing date never counts as too old.
        DateTime cutoff = DateTime.UtcNow.AddDays(-BackfillCutoffDays);

        if (header.CompletedDateTime.HasValue && header.CompletedDateTime.Value < cutoff)
        {
            return true;
        }

        if (header.PackedVerifiedDateTime.HasValue && header.PackedVerifiedDateTime.Value < cutoff)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Per-message materialization: create a fresh Document row (uploading the
    /// decoded printer commands to the document blob store), create a fresh
    /// PrintJob, hand both to the translator, and finally tag the legacy
    /// message so the next backfill pass skips it.
    /// </summary>
    private async Task MaterializePrintJobAndDocumentForPrintMessageAsync(PrintMessage pm, OrderFulfillment fulfillment, string? updatedBy, CancellationToken cancellationToken)
    {
        // The document is created first because both the blob upload and the print job use its Id.
        Document document = new()
        {
            OrderFulfillmentId = fulfillment.Id,
            UpdatedBy = updatedBy
        };

        PrintJob printJob = new()
        {
            Document = document,
            DocumentId = document.Id,
            UpdatedBy = updatedBy
        };

        // Stays null when the message carries no data, and the translator then receives null.
        string? resolvedDataUrl = null;
        if (!string.IsNullOrWhiteSpace(pm.DocumentData))
        {
            byte[] bytes;
            try
            {
                // DocumentData is tried as Base64 first; text that is not valid Base64 is stored
                // as its UTF-8 bytes instead.
                bytes = Convert.FromBase64String(pm.DocumentData);
            }
            catch (FormatException)
            {
                bytes = System.Text.Encoding.UTF8.GetBytes(pm.DocumentData);
            }
            // The file extension follows the message's document type after mapping.
            string ext = LegacyPrintMessagePrintJobTranslator.GetFileExtension(LegacyPrintMessagePrintJobTranslator.MapDocumentType(pm.DocumentType));
            // The blob is written right away under the document's Id, apart from when the tracked
            // rows are later saved.
            resolvedDataUrl = await documentBlobStore.UploadAsync(document.Id, bytes, ext).ConfigureAwait(false);
        }

        // The station is resolved from the message's queue and the purpose from the name mapped
        // from its default printer; either result may be null and is passed on as is.
        Guid? resolvedStationId = await ResolveBackfillPrintStationIdAsync(pm.Queue, cancellationToken).ConfigureAwait(false);
        string purposeName = LegacyPrintMessagePrintJobTranslator.MapDefaultPrinterToPurposeName(pm.DefaultPrinter);
        Guid? resolvedPurposeId = await ResolveBackfillPrinterPurposeIdAsync(purposeName, cancellationToken).ConfigureAwait(false);

        LegacyPrintMessagePrintJobTranslator.ApplyToPrintJob(pm, printJob, document, resolvedStationId, resolvedPurposeId, resolvedDataUrl);

        // Rows are added only after the translator has filled them, and the message is then
        // stamped with the new print job's Id.
        _db.Documents.Add(document);
        _db.PrintJobs.Add(printJob);
        pm.SourcePrintJobId = printJob.Id;
    }
}
