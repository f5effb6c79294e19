/*
 * Creates, imports, merges, deletes, closes and reopens purchase orders, and approves or rejects
 * their receipts, through the shared ManagerContext. Each public method first validates its input
 * and returns an ErrorOr error without saving if a check fails. Otherwise it loads the headers
 * with their details (and receipts or putaways when needed), changes the tracked entities, and
 * commits them with one SaveChangesAsync. ClosePosAsync, ReopenPosAsync, UpdateBolNumberAsync and
 * AddClientToPosAsync all load through LoadAsync, so any unknown id fails the whole batch before
 * anything changes.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.PurchaseOrders.Models;

namespace CYNOTIA.Mgr.Services.PurchaseOrders;

#pragma warning disable CS0618 // PoHeader, PoDetail and PoDetailReceipt are the receiving model in use
/// <summary>
/// Default implementation of IPoService, with the codes of PoUpdateService.
/// </summary>
public class PoService : IPoService
{
    /// <summary>
    /// The only state the service holds; the methods change tracked entities on this context and
    /// make one save at the end.
    /// </summary>
    private readonly ManagerContext _db;

    public PoService(ManagerContext db)
    {
        _db = db;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<int>> CreateAsync(AddOrUpdatePo data)
    {
        // The null check comes first because every later check reads from data.
        if (data == null)
            return Error.Validation("General.Validation", "PO data can't be null.");
        if (string.IsNullOrWhiteSpace(data.PoNumber))
            return Error.Validation("General.Validation", "PO number can't be blank.");
        if (data.PoLines == null || !data.PoLines.Any())
            return Error.Validation("General.Validation", "PO must have at least one line.");
        // Zero is accepted; only negative expected quantities are refused.
        if (data.PoLines.Any(l => l.ExpectedQuantity < 0))
            return Error.Validation("General.Validation", "PO lines cannot have a negative expected quantity.");

        // Reports each repeated line number once: lines numbered 1, 2, 2, 3, 3 give "2, 3".
        var duplicateLineNumbers = data.PoLines.GroupBy(l => l.LineNumber).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        if (duplicateLineNumbers.Any())
            return Error.Validation("General.Validation", $"PO lines have duplicate line numbers: {string.Join(", ", duplicateLineNumbers)}.");

        // Both sides are upper-cased, so "po-1" conflicts with an existing "PO-1". ImportAsync
        // uses the same test.
        if (await _db.PoHeaders.AnyAsync(p => p.PoNumber.ToUpper() == data.PoNumber.ToUpper()).ConfigureAwait(false))
            return Error.Conflict("General.Conflict", $"A PO already exists with the number '{data.PoNumber}'.");

        // An inactive facility is reported as not found, the same as a missing one.
        if (data.FacilityId.HasValue && !await _db.Facilities.AnyAsync(f => f.Id == data.FacilityId.Value && f.IsActive).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", "Could not find facility to associate with PO.");

        if (data.ClientId.HasValue && !await _db.Clients.AnyAsync(c => c.Id == data.ClientId.Value).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", "Could not find client to associate with PO.");

        // Item ids are made distinct before the lookup: lines for items 5, 5 and 9, with only 5 in
        // ItemMasters, report just "9".
        var itemIds = data.PoLines.Select(l => l.ItemId).Distinct().ToList();
        var existingItemIds = await _db.ItemMasters.Where(i => itemIds.Contains(i.Id)).Select(i => i.Id).ToListAsync().ConfigureAwait(false);
        var missingItemIds = itemIds.Except(existingItemIds).ToList();
        if (missingItemIds.Any())
            return Error.NotFound("General.NotFound", $"Could not find items with the following IDs: {string.Join(", ", missingItemIds)}.");

        // Unlike ImportAsync, the header and line statuses come from the request. ExternalId is
        // stored as HostId on both.
        var header = new PoHeader
        {
            PoNumber = data.PoNumber,
            PoType = data.PoType,
            Status = data.Status,
            BlindPo = data.BlindPo,
            BolNumber = data.BolNumber,
            VendorName = data.VendorName,
            FacilityId = data.FacilityId,
            ClientId = data.ClientId,
            HostId = data.ExternalId,
            ExpectedDateTime = data.ExpectedDateTime,
            CustomField1 = data.CustomField1,
            CustomField2 = data.CustomField2,
            CustomField3 = data.CustomField3,
            CustomField4 = data.CustomField4,
            CustomField5 = data.CustomField5
        };
        foreach (var line in data.PoLines)
        {
            // Each line is added to the header's collection with its PoHeader navigation set, so
            // adding the header at 321 brings the lines with it.
            header.PoDetails.Add(new PoDetail
            {
                PoHeader = header,
                LineNumber = line.LineNumber,
                Status = line.Status,
                ItemMasterId = line.ItemId,
                ExpectedQuantity = line.ExpectedQuantity,
                Value = line.Value,
                HostId = line.ExternalId,
                CustomField1 = line.CustomField1,
                CustomField2 = line.CustomField2,
                CustomField3 = line.CustomField3,
                CustomField4 = line.CustomField4,
                CustomField5 = line.CustomField5
            });
        }

        _db.PoHeaders.Add(header);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        // Read after the save, once the context has filled in the new header's key.
        return header.Id;
    }

    /// <summary>
    /// Lines are matched to items by item number; the client by name. An existing PO number is refused.
    /// </summary>
    public async Task<ErrorOr<Success>> ImportAsync(ImportPo data)
    {
        // Unlike CreateAsync, this path checks neither negative quantities nor duplicate line
        // numbers, and it looks up items by number instead of by id.
        if (data == null)
            return Error.Validation("General.Validation", "PO data can't be null.");
        if (string.IsNullOrWhiteSpace(data.PoNumber))
            return Error.Validation("General.Validation", "PO number can't be blank.");
        if (data.PoLines == null || data.PoLines.Count == 0)
            return Error.Validation("General.Validation", "PO must have at least one line.");

        if (await _db.PoHeaders.AnyAsync(p => p.PoNumber.ToUpper() == data.PoNumber.ToUpper()).ConfigureAwait(false))
            return Error.Conflict("General.Conflict", $"A PO already exists with the number '{data.PoNumber}'.");

        int? clientId = null;
        // A blank client name leaves ClientId null rather than causing an error.
        if (!string.IsNullOrWhiteSpace(data.Client))
        {
            var client = await _db.Clients.FirstOrDefaultAsync(c => c.ClientName == data.Client).ConfigureAwait(false);
            if (client == null)
                return Error.NotFound("General.NotFound", $"Could not find client '{data.Client}'.");
            clientId = client.Id;
        }

        // A null item number is turned into the empty string, here and again at 381, so the
        // dictionary lookup below uses the same key the check used.
        var numbers = data.PoLines.Select(l => l.ItemNumber ?? string.Empty).Distinct().ToList();
        var items = await _db.ItemMasters.Where(i => numbers.Contains(i.ItemNumber))
            .ToDictionaryAsync(i => i.ItemNumber, i => i.Id).ConfigureAwait(false);
        // Any number with no matching item fails the whole import before the header is built.
        var missing = numbers.Where(n => !items.ContainsKey(n)).ToList();
        if (missing.Any())
            return Error.NotFound("General.NotFound", $"Could not find items with the following numbers: {string.Join(", ", missing)}.");

        // Imported POs always start as Available. CreateDateTime falls back to the current UTC
        // time when the import gives none.
        var header = new PoHeader
        {
            PoNumber = data.PoNumber,
            PoType = data.PoType,
            Status = PoHeaderStatus.Available,
            BolNumber = data.BolNumber,
            VendorName = data.VendorName,
            ClientId = clientId,
            HostId = data.ExternalId,
            CreateDateTime = data.CreateDateTime ?? DateTime.UtcNow,
            ExpectedDateTime = data.ExpectedDateTime,
            CustomField1 = data.CustomField1,
            CustomField2 = data.CustomField2,
            CustomField3 = data.CustomField3,
            CustomField4 = data.CustomField4,
            CustomField5 = data.CustomField5
        };
        foreach (var line in data.PoLines)
        {
            header.PoDetails.Add(new PoDetail
            {
                PoHeader = header,
                LineNumber = line.LineNumber,
                Status = PoDetailStatus.Available,
                ItemMasterId = items[line.ItemNumber ?? string.Empty],
                ExpectedQuantity = line.ExpectedQuantity,
                Value = line.Value,
                LineDescription = line.ItemDescription,
                HostId = line.ExternalId,
                CustomField1 = line.CustomField1,
                CustomField2 = line.CustomField2,
                CustomField3 = line.CustomField3,
                CustomField4 = line.CustomField4,
                CustomField5 = line.CustomField5
            });
        }

        _db.PoHeaders.Add(header);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <inheritdoc />
    public Task<ErrorOr<Success>> MergePosAsync(IEnumerable<int> poList) =>
        MergeAsync(poList, p => p.HostId ?? p.PoNumber);

    /// <inheritdoc />
    public Task<ErrorOr<Success>> MergePosByPoNumberAsync(IEnumerable<int> poList) =>
        MergeAsync(poList, p => p.PoNumber);

    /// <summary>
    /// Within each group the lowest id survives; the other headers' lines are moved onto it and the
    /// emptied headers are removed.
    /// </summary>
    private async Task<ErrorOr<Success>> MergeAsync(IEnumerable<int> poList, Func<PoHeader, string> groupKey)
    {
        // A null list counts as empty. Duplicate ids are removed before counting, so [4, 4] is
        // still too few to merge.
        var ids = poList?.Distinct().ToList() ?? [];
        if (ids.Count < 2)
            return Error.Validation("General.Validation", "At least two POs are needed to merge.");

        var headers = await _db.PoHeaders.Include(p => p.PoDetails).Where(p => ids.Contains(p.Id)).ToListAsync().ConfigureAwait(false);
        // All ids must exist; otherwise the ones not found are listed and nothing is merged.
        if (headers.Count != ids.Count)
            return Error.NotFound("General.NotFound", $"Could not find POs with the following IDs: {string.Join(", ", ids.Except(headers.Select(h => h.Id)))}.");

        // Headers whose key is unique are left alone. MergePosAsync groups by HostId, falling back
        // to PoNumber, while MergePosByPoNumberAsync uses PoNumber only. Example: ids 4, 7 and 9
        // with numbers A, A and B move 7's lines onto 4 and leave 9 untouched. If no group has two
        // members, the save writes nothing and the call still succeeds.
        foreach (var group in headers.GroupBy(groupKey).Where(g => g.Count() > 1))
        {
            var target = group.OrderBy(h => h.Id).First();
            var nextLine = target.PoDetails.Select(d => d.LineNumber).DefaultIfEmpty(0).Max();
            foreach (var source in group.Where(h => h != target))
            {
                // The details are copied with ToList because the loop removes them from the
                // collection it walks.
                foreach (var detail in source.PoDetails.ToList())
                {
                    // Both the foreign key and the navigation are set, and the detail is moved
                    // between the two collections, so the in-memory graph matches what is saved.
                    detail.PoHeaderId = target.Id;
                    detail.PoHeader = target;
                    detail.LineNumber = ++nextLine;
                    source.PoDetails.Remove(detail);
                    target.PoDetails.Add(detail);
                }
                // The source header is removed only after all its lines have moved to the target.
                _db.PoHeaders.Remove(source);
            }
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// The approved quantity becomes the receipt's received quantity.
    /// </summary>
    public Task<ErrorOr<Success>> ApproveReceiptAsync(int poDetailReceiptId, int qty) =>
        SetApprovalAsync(poDetailReceiptId, qty, PoReceiptApprovalStatus.Approved);

    /// <summary>
    /// The rejected quantity is taken off the receipt's received quantity.
    /// </summary>
    public Task<ErrorOr<Success>> RejectReceiptAsync(int poDetailReceiptId, int qty) =>
        SetApprovalAsync(poDetailReceiptId, qty, PoReceiptApprovalStatus.Rejected);

    /// <summary>
    /// qty must lie between 0 and the current received quantity. Approving sets the received
    /// quantity to qty, and rejecting subtracts qty from it. With 10 received, approving 8 leaves 8
    /// and rejecting 3 leaves 7, so the result never goes below zero.
    /// </summary>
    private async Task<ErrorOr<Success>> SetApprovalAsync(int poDetailReceiptId, int qty, PoReceiptApprovalStatus status)
    {
        if (qty < 0)
            return Error.Validation("General.Validation", "Quantity can't be negative.");

        var receipt = await _db.PoDetailReceipts.FirstOrDefaultAsync(r => r.Id == poDetailReceiptId).ConfigureAwait(false);
        if (receipt == null)
            return Error.NotFound("General.NotFound", $"Could not find PO receipt {poDetailReceiptId}.");
        if (qty > receipt.ReceivedQuantity)
            return Error.Validation("General.Validation", $"Quantity {qty} exceeds the received quantity {receipt.ReceivedQuantity}.");

        // The status is overwritten on each call. A later call works from the received quantity
        // the earlier one left.
        receipt.ApprovalStatus = status;
        receipt.ReceivedQuantity = status == PoReceiptApprovalStatus.Approved ? qty : receipt.ReceivedQuantity - qty;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteAsync(int poHeaderId)
    {
        // Receipts are loaded only to test for them; a PO with any receipt on any line cannot be
        // deleted here.
        var header = await _db.PoHeaders.Include(p => p.PoDetails).ThenInclude(d => d.PoDetailReceipts)
            .FirstOrDefaultAsync(p => p.Id == poHeaderId).ConfigureAwait(false);
        if (header == null)
            return Error.NotFound("General.NotFound", $"Could not find PO {poHeaderId}.");
        if (header.PoDetails.Any(d => d.PoDetailReceipts.Any()))
            return Error.Conflict("General.Conflict", $"Cannot delete PO '{header.PoNumber}': it has receipts.");

        // Details are removed explicitly along with the header.
        _db.PoDetails.RemoveRange(header.PoDetails);
        _db.PoHeaders.Remove(header);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<string>> DeletePosAsync(IEnumerable<int> ids, bool allowNonClosed)
    {
        // A null list becomes empty, which then falls through to the not-found error at 495.
        var idList = ids?.Distinct().ToList() ?? [];
        var headers = await _db.PoHeaders.Include(p => p.PoDetails).ThenInclude(d => d.PoDetailReceipts).ThenInclude(r => r.Putaways)
            .Where(p => idList.Contains(p.Id)).ToListAsync().ConfigureAwait(false);
        if (headers.Count == 0)
            return Error.NotFound("General.NotFound", "Could not find any of the POs to delete.");

        // Unless allowNonClosed is set, only Complete headers are deleted. The others are loaded
        // but left in place, and ids that match no PO are ignored as long as at least one is
        // found.
        var deletable = headers.Where(h => allowNonClosed || h.Status == PoHeaderStatus.Complete).ToList();
        foreach (var header in deletable)
        {
            // Deletion works from the bottom up: putaways, then receipts, then details, then the
            // header. The putaways are loaded at 492 so they can be removed here.
            foreach (var receipt in header.PoDetails.SelectMany(d => d.PoDetailReceipts))
            {
                if (receipt.Putaways != null)
                    _db.Putaways.RemoveRange(receipt.Putaways);
                _db.PoDetailReceipts.Remove(receipt);
            }
            _db.PoDetails.RemoveRange(header.PoDetails);
            _db.PoHeaders.Remove(header);
        }
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Only headers that were found are counted: 5 found with 3 Complete gives "Deleted 3
        // PO(s); 2 not closed and left in place." Ids with no PO are not counted as skipped.
        var skipped = headers.Count - deletable.Count;
        return skipped == 0
            ? $"Deleted {deletable.Count} PO(s)."
            : $"Deleted {deletable.Count} PO(s); {skipped} not closed and left in place.";
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ClosePosAsync(IEnumerable<int> ids, string username, Action<PurchaseOrderComplete> completeHostTrigger)
    {
        var headers = await LoadAsync(ids).ConfigureAwait(false);
        if (headers.IsError)
            return headers.Errors;

        // Headers already Complete are not touched. Closing a header marks every one of its lines
        // Complete.
        foreach (var header in headers.Value.Where(h => h.Status != PoHeaderStatus.Complete))
        {
            header.Status = PoHeaderStatus.Complete;
            foreach (var detail in header.PoDetails)
                detail.Status = PoDetailStatus.Complete;
        }
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Runs after the save, once for every loaded header, including those that were already
        // Complete. A null trigger is allowed.
        foreach (var header in headers.Value)
            completeHostTrigger?.Invoke(new PurchaseOrderComplete { PoNumber = header.PoNumber });
        return Result.Success;
    }

    /// <summary>
    /// Lines go back to Partial when they have receipts, else Available; the header to InProcess
    /// or Available likewise.
    /// </summary>
    public async Task<ErrorOr<Success>> ReopenPosAsync(IEnumerable<int> ids, string username)
    {
        var headers = await LoadAsync(ids, withReceipts: true).ConfigureAwait(false);
        if (headers.IsError)
            return headers.Errors;

        // Only Complete headers are reopened; the others keep their status.
        foreach (var header in headers.Value.Where(h => h.Status == PoHeaderStatus.Complete))
        {
            foreach (var detail in header.PoDetails)
                detail.Status = detail.PoDetailReceipts.Any() ? PoDetailStatus.Partial : PoDetailStatus.Available;
            // The header becomes InProcess if any of its lines has a receipt, and Available
            // otherwise. This relies on the receipts loaded by withReceipts at 543.
            header.Status = header.PoDetails.Any(d => d.PoDetailReceipts.Any()) ? PoHeaderStatus.InProcess : PoHeaderStatus.Available;
        }
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UpdateBolNumberAsync(IEnumerable<int> ids, string bolNumber)
    {
        var headers = await LoadAsync(ids).ConfigureAwait(false);
        if (headers.IsError)
            return headers.Errors;

        // Every loaded header gets the same value, whatever their status.
        foreach (var header in headers.Value)
            header.BolNumber = bolNumber;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> AddClientToPosAsync(IEnumerable<int> ids, int clientId)
    {
        // The client is checked before loading, so an unknown client fails even when the PO ids
        // are valid.
        if (!await _db.Clients.AnyAsync(c => c.Id == clientId).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", "Could not find client to associate with PO.");

        var headers = await LoadAsync(ids).ConfigureAwait(false);
        if (headers.IsError)
            return headers.Errors;

        foreach (var header in headers.Value)
            header.ClientId = clientId;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Shared loader for the batch updates. Ids are made distinct, an empty list is a validation
    /// error, and any id with no PO fails the whole call, so callers change either all the
    /// requested headers or none.
    /// </summary>
    private async Task<ErrorOr<List<PoHeader>>> LoadAsync(IEnumerable<int> ids, bool withReceipts = false)
    {
        var idList = ids?.Distinct().ToList() ?? [];
        if (idList.Count == 0)
            return Error.Validation("General.Validation", "No POs were given.");

        // Receipts are included only when asked for; ReopenPosAsync needs them to pick the new
        // statuses.
        IQueryable<PoHeader> query = withReceipts
            ? _db.PoHeaders.Include(p => p.PoDetails).ThenInclude(d => d.PoDetailReceipts)
            : _db.PoHeaders.Include(p => p.PoDetails);
        var headers = await query.Where(p => idList.Contains(p.Id)).ToListAsync().ConfigureAwait(false);
        var missing = idList.Except(headers.Select(h => h.Id)).ToList();
        if (missing.Count > 0)
            return Error.NotFound("General.NotFound", $"Could not find POs with the following IDs: {string.Join(", ", missing)}.");
        return headers;
    }
}
#pragma warning restore CS0618
