/*
 * Changes an existing purchase order found by its PO number, compared without regard to case, and
 * reports the outcome as an ErrorOr value rather than throwing. UpdateAsync does a full
 * replacement. It validates the request, checks that the referenced facility, client and items
 * exist, and loads the header with its lines and their receipts. It then overwrites every header
 * field and brings the lines into step with the request by line number. PatchAsync copies only the
 * named fields through PatchApplier and rechecks the facility only when it changed. Both methods
 * work through the one injected context and save at most once per call.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Services.PurchaseOrders.Models;
using CYNOTIA.Mgr.Services.PurchaseOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Update;

public class PoUpdateService : IPoUpdateService
{
    /// <summary>
    /// Tracks every change a call makes until its single SaveChangesAsync.
    /// </summary>
    private readonly ManagerContext _db;

    public PoUpdateService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(string poNumber, AddOrUpdatePo data)
    {
        if (data == null)
            return Error.Validation("General.Validation", "PO data can't be null.");

        if (string.IsNullOrWhiteSpace(poNumber))
            return Error.Validation("General.Validation", "PO number can't be blank.");

        // A null or empty line list is rejected before any database query runs.
        if (data.PoLines == null || !data.PoLines.Any())
            return Error.Validation("General.Validation", "PO must have at least one line.");

        if (data.PoLines.Any(l => l.ExpectedQuantity < 0))
            return Error.Validation("General.Validation", "PO lines cannot have a negative expected quantity.");

        // Lines numbered 1, 2, 2 group into key 2 with a count of 2, so the error reads "duplicate
        // line numbers: 2.".
        var duplicateLineNumbers = data.PoLines
            .GroupBy(l => l.LineNumber)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key)
            .ToList();

        if (duplicateLineNumbers.Any())
            return Error.Validation("General.Validation", $"PO lines have duplicate line numbers: {string.Join(", ", duplicateLineNumbers)}.");

        // A set facility must exist and be active; a null FacilityId passes and clears the
        // association further down.
        if (data.FacilityId.HasValue)
        {
            var facilityExists = await _db.Facilities.AnyAsync(f => f.Id == data.FacilityId.Value && f.IsActive).ConfigureAwait(false);
            if (!facilityExists)
                return Error.NotFound("General.NotFound", "Could not find facility to associate with PO.");
        }

        if (data.ClientId.HasValue)
        {
            var clientExists = await _db.Clients.AnyAsync(c => c.Id == data.ClientId.Value).ConfigureAwait(false);
            if (!clientExists)
                return Error.NotFound("General.NotFound", "Could not find client to associate with PO.");
        }

        // Distinct queries each item once even when it appears on several lines. With A, B, A
        // requested and only A stored, Except leaves B as missing.
        var itemIds = data.PoLines.Select(l => l.ItemId).Distinct().ToList();
        var existingItemIds = await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .Select(i => i.Id)
            .ToListAsync()
            .ConfigureAwait(false);
        var missingItemIds = itemIds.Except(existingItemIds).ToList();
        if (missingItemIds.Any())
            return Error.NotFound("General.NotFound", $"Could not find items with the following IDs: {string.Join(", ", missingItemIds)}.");

        // Comparing through ToUpper lets "po-1" find "PO-1". The receipts are included because the
        // conflict check below reads them.
        var existing = await _db.PoHeaders
            .Include(p => p.PoDetails).ThenInclude(d => d.PoDetailReceipts)
            .FirstOrDefaultAsync(p => p.PoNumber != null && p.PoNumber.ToUpper() == poNumber.ToUpper())
            .ConfigureAwait(false);

        if (existing == null)
            return Error.NotFound("General.NotFound", $"Could not find PO '{poNumber}'.");

        // Any stored line whose number is absent from the request is marked for deletion.
        var incomingLineNumbers = data.PoLines.Select(l => l.LineNumber).ToHashSet();
        var existingDetails = existing.PoDetails.ToList();
        var detailsToRemove = existingDetails.Where(l => !incomingLineNumbers.Contains(l.LineNumber)).ToList();

        // A line slated for deletion that already has receipts blocks the whole update. The check
        // runs before any field is assigned, so the tracked header is still unchanged when this
        // error returns.
        var conflicting = detailsToRemove
            .Where(l => l.PoDetailReceipts.Any())
            .Select(l => l.LineNumber)
            .ToList();

        if (conflicting.Any())
            return Error.Conflict("General.Conflict", $"Cannot remove PO lines with existing receipts: {string.Join(", ", conflicting)}.");

        // Every header field is replaced, so a null in the request clears the stored value.
        existing.PoType = data.PoType;
        existing.Status = data.Status;
        existing.BlindPo = data.BlindPo;
        existing.BolNumber = data.BolNumber;
        existing.VendorName = data.VendorName;
        existing.FacilityId = data.FacilityId;
        existing.ClientId = data.ClientId;
        existing.HostId = data.ExternalId;
        existing.ExpectedDateTime = data.ExpectedDateTime;
        existing.CustomField1 = data.CustomField1;
        existing.CustomField2 = data.CustomField2;
        existing.CustomField3 = data.CustomField3;
        existing.CustomField4 = data.CustomField4;
        existing.CustomField5 = data.CustomField5;

        _db.PoDetails.RemoveRange(detailsToRemove);

        foreach (var dataLine in data.PoLines)
        {
            // existingDetails is the snapshot taken before removal. A matched line is never among
            // the deleted ones because its number is in incomingLineNumbers.
            var line = existingDetails.FirstOrDefault(l => l.LineNumber == dataLine.LineNumber);
            if (line != null)
            {
                line.Status = dataLine.Status;
                line.ItemMasterId = dataLine.ItemId;
                line.ExpectedQuantity = dataLine.ExpectedQuantity;
                line.HostId = dataLine.ExternalId;
                line.CustomField1 = dataLine.CustomField1;
                line.CustomField2 = dataLine.CustomField2;
                line.CustomField3 = dataLine.CustomField3;
                line.CustomField4 = dataLine.CustomField4;
                line.CustomField5 = dataLine.CustomField5;
            }
            else
            {
                // The new line is linked by setting PoHeaderId directly instead of adding it to
                // the header's PoDetails collection.
                _db.PoDetails.Add(new PoDetail
                {
                    PoHeaderId = existing.Id,
                    LineNumber = dataLine.LineNumber,
                    Status = dataLine.Status,
                    ItemMasterId = dataLine.ItemId,
                    ExpectedQuantity = dataLine.ExpectedQuantity,
                    HostId = dataLine.ExternalId,
                    CustomField1 = dataLine.CustomField1,
                    CustomField2 = dataLine.CustomField2,
                    CustomField3 = dataLine.CustomField3,
                    CustomField4 = dataLine.CustomField4,
                    CustomField5 = dataLine.CustomField5
                });
            }
        }

        // Header changes, removals, updates and inserts are all committed in one save.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return new Success();
    }

    public async Task<ErrorOr<Success>> PatchAsync(string poNumber, PatchPo data, HashSet<string> providedFields)
    {
        if (string.IsNullOrWhiteSpace(poNumber))
            return Error.Validation("General.Validation", "PO number can't be blank.");

        // providedFields names which properties of data to apply; an empty set means there is
        // nothing to do.
        if (providedFields.Count == 0)
            return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");

        // No lines are loaded because a patch only changes header fields.
        var existing = await _db.PoHeaders
            .FirstOrDefaultAsync(p => p.PoNumber != null && p.PoNumber.ToUpper() == poNumber.ToUpper())
            .ConfigureAwait(false);

        if (existing == null)
            return Error.NotFound("General.NotFound", $"Could not find PO '{poNumber}'.");

        // The facility is captured before patching so that the existence check runs only when the
        // value actually changed. Patching the facility to null skips the check.
        var originalFacilityId = existing.FacilityId;

        // Errors from the applier are returned as they are. Its boolean value decides below
        // whether anything is saved.
        var result = PatchApplier.Apply(data, existing, providedFields);

        if (result.IsError)
            return result.Errors;

        if (existing.FacilityId.HasValue && existing.FacilityId != originalFacilityId)
        {
            var facilityId = existing.FacilityId.Value;
            var facilityExists = await _db.Facilities.AnyAsync(f => f.Id == facilityId && f.IsActive).ConfigureAwait(false);
            if (!facilityExists)
            {
                // Detaching drops the already-changed tracked header, so a later save on the same
                // context cannot persist the rejected facility.
                _db.Entry(existing).State = EntityState.Detached;
                return Error.NotFound("General.NotFound", "Could not find facility to associate with PO.");
            }
        }

        // The save is skipped when the applier reports false, yet Success is still returned.
        if (result.Value)
            await _db.SaveChangesAsync().ConfigureAwait(false);

        return new Success();
    }
}
