/*
 * Manages lots by id or by number: lookups, lot number pattern checks, create, full update,
 * add-or-update, patch, merge and delete. Writes go through ManagerContext, while the grid read
 * uses Dapper on the same connection. Lot numbers are kept unique by checks before each create,
 * rename and patch. Delete and merge rely on the same set of tables: CountReferencesAsync counts
 * the rows that hold the lot by id or by number, and MergeAsync moves those same rows onto the
 * destination lot. Entry points that take a number call FindAsync first, then do the same work as
 * the id-based ones.
 */
using System.Text.RegularExpressions;
using Dapper;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Lots.Constants;
using CYNOTIA.Mgr.Services.Lots.Models;

namespace CYNOTIA.Mgr.Services.Lots;

/// <summary>
/// Default implementation of ILotService. Lot numbers are unique; a lot that anything still refers
/// to is not deleted, and a merge moves every reference onto the destination lot first.
/// </summary>
public class LotService : ILotService
{
    private readonly ManagerContext _db;
    private readonly IAppSettingsService _appSettingsService;

    public LotService(ManagerContext db, IAppSettingsService appSettingsService)
    {
        _db = db;
        _appSettingsService = appSettingsService;
    }

    /// <summary>
    /// Runs the grid SQL (SQL Server text) on the context's connection.
    /// </summary>
    public async Task<IEnumerable<LotGridItem>> GetLotGridDataAsync()
    {
        // Dapper runs the query on the connection EF Core holds for this context, with no tracking
        // or EF mapping involved.
        var connection = _db.Database.GetDbConnection();
        return await connection.QueryAsync<LotGridItem>(LotServiceConstants.LotGridDataSql).ConfigureAwait(false);
    }

    public async Task<ErrorOr<int>> GetIdAsync(string lotNumber)
    {
        var lotResult = await FindAsync(lotNumber).ConfigureAwait(false);
        // Blank and unknown numbers come back as FindAsync's validation and NotFound errors.
        return lotResult.IsError ? lotResult.Errors : lotResult.Value.Id;
    }

    /// <summary>
    /// Only existence is reported; blank input is a validation error rather than false.
    /// </summary>
    public async Task<ErrorOr<bool>> LotExistsAsync(string lotNumber)
    {
        if (string.IsNullOrWhiteSpace(lotNumber))
            return Error.Validation("General.Validation", "Lot number can't be blank.");

        return await _db.Lots.AnyAsync(l => l.LotNumber == lotNumber).ConfigureAwait(false);
    }

    public async Task<ErrorOr<bool>> LotNumberMatchesRegexAsync(string lotNumber)
    {
        if (string.IsNullOrWhiteSpace(lotNumber))
            return Error.Validation("General.Validation", "Lot number can't be blank.");

        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (settings is null)
            return Error.Failure("General.Failure", "Failed to retrieve app settings.");

        // No pattern configured means every number is accepted.
        if (string.IsNullOrEmpty(settings.LotRegex))
            return true;

        // Regex.IsMatch finds the pattern anywhere in the number unless the pattern is anchored.
        // For example, \d+ accepts "LOT7" but ^\d+$ does not. An invalid stored pattern makes this
        // throw.
        return Regex.IsMatch(lotNumber, settings.LotRegex);
    }

    public async Task<ErrorOr<LotReferenceCounts>> GetReferenceCountsAsync(int id)
    {
        // The lot is read without tracking, since nothing is changed here.
        var lot = await _db.Lots.AsNoTracking().FirstOrDefaultAsync(l => l.Id == id).ConfigureAwait(false);
        if (lot is null)
            return Error.NotFound("General.NotFound", "Could not find lot.");

        return await CountReferencesAsync(lot).ConfigureAwait(false);
    }

    public async Task<ErrorOr<int>> CreateAsync(AddOrUpdateLot data, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(data.LotNumber))
            return Error.Validation("General.Validation", "Lot number can't be blank.");

        // This is an exact-number check; whether numbers that differ only in case clash depends on
        // the database comparison.
        if (await _db.Lots.AnyAsync(l => l.LotNumber == data.LotNumber).ConfigureAwait(false))
            return Error.Conflict("General.Conflict", $"A lot already exists with the number '{data.LotNumber}'.");

        // The created and updated times share one value.
        var now = DateTime.UtcNow;
        var lot = new Lot
        {
            LotNumber = data.LotNumber,
            ExpirationDate = data.ExpirationDate,
            CreatedDateTime = now,
            UpdatedDateTime = now,
            UpdatedBy = updatedBy
        };
        _db.Lots.Add(lot);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return lot.Id;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(int id, AddOrUpdateLot data, string updatedBy)
    {
        var lot = await _db.Lots.FirstOrDefaultAsync(l => l.Id == id).ConfigureAwait(false);
        if (lot is null)
            return Error.NotFound("General.NotFound", "Could not find lot.");

        // Both update overloads end in ProcessUpdateAsync, which may also rename the lot.
        return await ProcessUpdateAsync(lot, data, updatedBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> UpdateAsync(string lotNumber, AddOrUpdateLot data, string updatedBy)
    {
        var lotResult = await FindAsync(lotNumber).ConfigureAwait(false);
        if (lotResult.IsError)
            return lotResult.Errors;

        return await ProcessUpdateAsync(lotResult.Value, data, updatedBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> AddOrUpdateAsync(string lotNumber, AddOrUpdateLot data, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(lotNumber))
            return Error.Validation("General.Validation", "Lot number can't be blank.");

        // An existing number is updated through UpdateAsync by number, which still requires
        // data.LotNumber; a blank one is refused there.
        if (await _db.Lots.AnyAsync(l => l.LotNumber == lotNumber).ConfigureAwait(false))
            return await UpdateAsync(lotNumber, data, updatedBy).ConfigureAwait(false);

        // A create takes the addressed number when the request leaves its own blank.
        var createData = new AddOrUpdateLot
        {
            LotNumber = string.IsNullOrWhiteSpace(data.LotNumber) ? lotNumber : data.LotNumber,
            ExpirationDate = data.ExpirationDate
        };
        // CreateAsync repeats the blank and uniqueness checks on the chosen number.
        var created = await CreateAsync(createData, updatedBy).ConfigureAwait(false);
        return created.IsError ? created.Errors : Result.Success;
    }

    public async Task<ErrorOr<Success>> PatchAsync(int id, AddOrUpdateLot data, HashSet<string> providedFields, string updatedBy)
    {
        var lot = await _db.Lots.FirstOrDefaultAsync(l => l.Id == id).ConfigureAwait(false);
        if (lot is null)
            return Error.NotFound("General.NotFound", "Could not find lot.");

        // Both patch overloads share ProcessPatchAsync, which refuses an empty providedFields
        // before anything else.
        return await ProcessPatchAsync(lot, data, providedFields, updatedBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> PatchAsync(string lotNumber, AddOrUpdateLot data, HashSet<string> providedFields, string updatedBy)
    {
        var lotResult = await FindAsync(lotNumber).ConfigureAwait(false);
        if (lotResult.IsError)
            return lotResult.Errors;

        return await ProcessPatchAsync(lotResult.Value, data, providedFields, updatedBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<MergeLotsResult>> MergeAsync(MergeLotsWithNumbers data, string updatedBy)
    {
        var source = await FindAsync(data.SourceLotNumber).ConfigureAwait(false);
        if (source.IsError)
            return source.Errors;

        var destination = await FindAsync(data.DestinationLotNumber).ConfigureAwait(false);
        if (destination.IsError)
            return destination.Errors;

        // Resolves both numbers to ids and hands over to the id-based merge, which also refuses to
        // merge a lot into itself.
        return await MergeAsync(new MergeLotsWithIds
        {
            SourceId = source.Value.Id,
            DestinationId = destination.Value.Id,
            KeepSourceExpirationDate = data.KeepSourceExpirationDate
        }, updatedBy).ConfigureAwait(false);
    }

    /// <summary>
    /// Source inventory joins the destination lot's row at the same item, location and LPN, or is
    /// relabelled; every other reference is re-pointed, and the source lot is deleted.
    /// </summary>
    public async Task<ErrorOr<MergeLotsResult>> MergeAsync(MergeLotsWithIds data, string updatedBy)
    {
        // Checked first, so the same lot is never loaded as both source and destination.
        if (data.SourceId == data.DestinationId)
            return Error.Validation("General.Validation", "Source lot and destination lot must be different.");

        var source = await _db.Lots.FirstOrDefaultAsync(l => l.Id == data.SourceId).ConfigureAwait(false);
        if (source is null)
            return Error.NotFound("General.NotFound", "Could not find source lot.");

        var destination = await _db.Lots.FirstOrDefaultAsync(l => l.Id == data.DestinationId).ConfigureAwait(false);
        if (destination is null)
            return Error.NotFound("General.NotFound", "Could not find destination lot.");

        // The result starts with both lot numbers; the loop and the bulk updates below fill in the
        // counters.
        var result = new MergeLotsResult
        {
            SourceLotNumber = source.LotNumber,
            DestinationLotNumber = destination.LotNumber
        };
        var now = DateTime.UtcNow;

        // Both inventory sets are loaded up front, so a source row is combined only with a
        // destination row that existed before the merge.
        var sourceInventory = await _db.Inventories.Where(i => i.LotId == source.Id).ToListAsync().ConfigureAwait(false);
        var destinationInventory = await _db.Inventories.Where(i => i.LotId == destination.Id).ToListAsync().ConfigureAwait(false);
        foreach (var inventory in sourceInventory)
        {
            // QuantityMoved adds up every source row, whether it is combined or relabelled.
            result.QuantityMoved += inventory.Quantity;
            // For example, a source row of 5 and a destination row of 7 with the same item,
            // location and LPN leave one row of 12. InventoryCombined rises by one and
            // QuantityMoved by 5.
            var match = destinationInventory.FirstOrDefault(d =>
                d.ItemMasterId == inventory.ItemMasterId && d.LocationId == inventory.LocationId && d.LpnId == inventory.LpnId);
            if (match is not null)
            {
                // OldQuantity keeps the destination's quantity from before the merge, and the row
                // is stamped with the caller and the time.
                match.OldQuantity = match.Quantity;
                match.Quantity += inventory.Quantity;
                match.UpdatedBy = updatedBy;
                match.UpdatedDateTime = now;
                // The combined source row is deleted, not kept at zero.
                _db.Inventories.Remove(inventory);
                result.InventoryCombined++;
            }
            else
            {
                // With no match, the row keeps its item, location, LPN and quantity, and only its
                // lot changes.
                inventory.LotId = destination.Id;
                inventory.UpdatedBy = updatedBy;
                inventory.UpdatedDateTime = now;
                result.InventoryMoved++;
            }
        }

        // The source date is copied even when it is null.
        if (data.KeepSourceExpirationDate)
        {
            destination.ExpirationDate = source.ExpirationDate;
            result.ExpirationDateTaken = true;
        }
        // The destination is marked as updated whether or not it takes the source's expiration
        // date.
        destination.UpdatedBy = updatedBy;
        destination.UpdatedDateTime = now;
        // Tracked inventory and lot changes are saved before the bulk updates, because
        // ExecuteUpdateAsync writes straight to the database and does not go through the change
        // tracker.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Ids and numbers are copied to locals so the query expressions capture plain values.
        int sourceId = source.Id, destinationId = destination.Id;
        // Each ExecuteUpdateAsync returns the number of rows it changed, and those counts add up
        // in ReferencesMoved.
        result.ReferencesMoved += await _db.Picks.Where(x => x.LotId == sourceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotId, destinationId)).ConfigureAwait(false);
        result.ReferencesMoved += await _db.Packs.Where(x => x.LotId == sourceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotId, destinationId)).ConfigureAwait(false);
        result.ReferencesMoved += await _db.PickTicketLines.Where(x => x.LotId == sourceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotId, destinationId)).ConfigureAwait(false);
        result.ReferencesMoved += await _db.PickTicketConsolidationLines.Where(x => x.LotId == sourceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotId, destinationId)).ConfigureAwait(false);
        result.ReferencesMoved += await _db.ItemOrderLines.Where(x => x.LotId == sourceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotId, destinationId)).ConfigureAwait(false);
        result.ReferencesMoved += await _db.CycleCounts.Where(x => x.LotId == sourceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotId, destinationId)).ConfigureAwait(false);
        result.ReferencesMoved += await _db.CycleCountsPerformed.Where(x => x.LotId == sourceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotId, destinationId)).ConfigureAwait(false);
        result.ReferencesMoved += await _db.AssemblyConsumptions.Where(x => x.LotId == sourceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotId, destinationId)).ConfigureAwait(false);
        result.ReferencesMoved += await _db.AssemblyProductions.Where(x => x.LotId == sourceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotId, destinationId)).ConfigureAwait(false);

        string sourceNumber = source.LotNumber, destinationNumber = destination.LotNumber;
        // These tables hold the lot by number rather than by id, so their numbers are rewritten to
        // the destination's number.
        result.LotNumberReferencesRewritten += await _db.PoDetailReceipts.Where(x => x.LotNumber == sourceNumber).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotNumber, destinationNumber)).ConfigureAwait(false);
        result.LotNumberReferencesRewritten += await _db.ShippingPackageItems.Where(x => x.LotNumber == sourceNumber).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotNumber, destinationNumber)).ConfigureAwait(false);
        result.LotNumberReferencesRewritten += await _db.ShippingBoxItems.Where(x => x.LotNumber == sourceNumber).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotNumber, destinationNumber)).ConfigureAwait(false);
        result.LotNumberReferencesRewritten += await _db.OrderDetailLotSerials.Where(x => x.LotNumber == sourceNumber).ExecuteUpdateAsync(s => s.SetProperty(x => x.LotNumber, destinationNumber)).ConfigureAwait(false);

        // The source lot is removed last, after every row in the tables above has been moved off
        // it.
        _db.Lots.Remove(source);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return result;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(int id)
    {
        var lot = await _db.Lots.FirstOrDefaultAsync(l => l.Id == id).ConfigureAwait(false);
        if (lot is null)
            return Error.NotFound("General.NotFound", "Could not find lot.");

        // Delete by id and delete by number both end in ProcessDeleteAsync, which refuses while
        // anything still refers to the lot.
        return await ProcessDeleteAsync(lot).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> DeleteAsync(string lotNumber)
    {
        var lotResult = await FindAsync(lotNumber).ConfigureAwait(false);
        if (lotResult.IsError)
            return lotResult.Errors;

        return await ProcessDeleteAsync(lotResult.Value).ConfigureAwait(false);
    }

    private async Task<ErrorOr<Lot>> FindAsync(string lotNumber)
    {
        // Looks the lot up by its exact number; blank input is refused without a query.
        if (string.IsNullOrWhiteSpace(lotNumber))
            return Error.Validation("General.Validation", "Lot number can't be blank.");

        var lot = await _db.Lots.FirstOrDefaultAsync(l => l.LotNumber == lotNumber).ConfigureAwait(false);
        if (lot is null)
            return Error.NotFound("General.NotFound", $"Could not find lot '{lotNumber}'.");

        return lot;
    }

    private async Task<ErrorOr<Success>> ProcessUpdateAsync(Lot lot, AddOrUpdateLot data, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(data.LotNumber))
            return Error.Validation("General.Validation", "Lot number can't be blank.");

        // The uniqueness check is skipped when the number is unchanged, so saving a lot again with
        // its own number passes.
        if (lot.LotNumber != data.LotNumber && await _db.Lots.AnyAsync(l => l.LotNumber == data.LotNumber).ConfigureAwait(false))
            return Error.Conflict("General.Conflict", $"A lot already exists with the number '{data.LotNumber}'.");

        lot.LotNumber = data.LotNumber;
        // A full update replaces ExpirationDate too, so a null in the request clears it.
        lot.ExpirationDate = data.ExpirationDate;
        lot.UpdatedBy = updatedBy;
        lot.UpdatedDateTime = DateTime.UtcNow;
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    private async Task<ErrorOr<Success>> ProcessPatchAsync(Lot lot, AddOrUpdateLot data, HashSet<string> providedFields, string updatedBy)
    {
        if (providedFields.Count == 0)
            return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");

        // The blank and clash checks apply only to a listed LotNumber that differs from the
        // current one.
        if (providedFields.Contains(nameof(AddOrUpdateLot.LotNumber)) && lot.LotNumber != data.LotNumber)
        {
            if (string.IsNullOrWhiteSpace(data.LotNumber))
                return Error.Validation("General.Validation", "Lot number can't be blank.");
            if (await _db.Lots.AnyAsync(l => l.LotNumber == data.LotNumber).ConfigureAwait(false))
                return Error.Conflict("General.Conflict", $"A lot already exists with the number '{data.LotNumber}'.");
        }

        // PatchApplier copies the listed fields onto the tracked lot. UpdatedBy and the timestamp
        // are set and saved only when it returns true.
        var patchResult = PatchApplier.Apply(data, lot, providedFields);
        if (patchResult.IsError)
            return patchResult.Errors;

        if (patchResult.Value)
        {
            lot.UpdatedBy = updatedBy;
            lot.UpdatedDateTime = DateTime.UtcNow;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }

    private async Task<ErrorOr<Success>> ProcessDeleteAsync(Lot lot)
    {
        // Any row in any referencing table blocks the delete, and the error lists the holders from
        // the counts.
        var counts = await CountReferencesAsync(lot).ConfigureAwait(false);
        if (counts.Total > 0)
            return Error.Conflict("General.Conflict", $"Lot '{lot.LotNumber}' is still referenced by {string.Join(", ", counts.Holders())}.");

        _db.Lots.Remove(lot);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Each count is awaited in turn, because one context can't run queries at the same time.
    /// Tables keyed by lot id are matched on LotId; the receipt, shipping and order detail tables
    /// are matched on the lot number.
    /// </summary>
    private async Task<LotReferenceCounts> CountReferencesAsync(Lot lot)
    {
        int id = lot.Id;
        string number = lot.LotNumber;
        return new LotReferenceCounts
        {
            LotId = id,
            LotNumber = number,
            Inventories = await _db.Inventories.CountAsync(x => x.LotId == id).ConfigureAwait(false),
            OnHandQuantity = await _db.Inventories.Where(x => x.LotId == id).SumAsync(x => x.Quantity).ConfigureAwait(false),
            Picks = await _db.Picks.CountAsync(x => x.LotId == id).ConfigureAwait(false),
            Packs = await _db.Packs.CountAsync(x => x.LotId == id).ConfigureAwait(false),
            PickTicketLines = await _db.PickTicketLines.CountAsync(x => x.LotId == id).ConfigureAwait(false),
            PickTicketConsolidationLines = await _db.PickTicketConsolidationLines.CountAsync(x => x.LotId == id).ConfigureAwait(false),
            OrderLines = await _db.ItemOrderLines.CountAsync(x => x.LotId == id).ConfigureAwait(false),
            CycleCounts = await _db.CycleCounts.CountAsync(x => x.LotId == id).ConfigureAwait(false),
            CycleCountsPerformed = await _db.CycleCountsPerformed.CountAsync(x => x.LotId == id).ConfigureAwait(false),
            AssemblyConsumptions = await _db.AssemblyConsumptions.CountAsync(x => x.LotId == id).ConfigureAwait(false),
            AssemblyProductions = await _db.AssemblyProductions.CountAsync(x => x.LotId == id).ConfigureAwait(false),
            PoDetailReceipts = await _db.PoDetailReceipts.CountAsync(x => x.LotNumber == number).ConfigureAwait(false),
            ShippingPackageItems = await _db.ShippingPackageItems.CountAsync(x => x.LotNumber == number).ConfigureAwait(false),
            ShippingBoxItems = await _db.ShippingBoxItems.CountAsync(x => x.LotNumber == number).ConfigureAwait(false),
            OrderDetailLotSerials = await _db.OrderDetailLotSerials.CountAsync(x => x.LotNumber == number).ConfigureAwait(false)
        };
    }
}
