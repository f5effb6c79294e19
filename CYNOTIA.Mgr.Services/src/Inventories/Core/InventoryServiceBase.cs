/*
 * Keeps stock quantities per location, item and lot in the Inventories table of the shared
 * ManagerContext. It adds, imports, adjusts, moves and deletes rows, and reports summed
 * quantities. The add, adjust, import and move paths work the same way. They validate the request,
 * reject the location the location service reports as unknown, load app settings and resolve the
 * item. Only when the item requires lots and TrackLotInventory is on do they find or create a Lot
 * by its number. They then merge into the single row that matches location, item and lot id, or
 * add one, and commit with a SaveChangesAsync whose exceptions become a Failure error. Moves are
 * split: PrepareMoveInventoryAsync validates and resolves lot ids, and MoveInventoryAsync applies
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Cmn.Extensions;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Inventories.Core {
    public abstract partial class InventoryServiceBase : IInventoryService
    {
        /// <summary>
        /// The EF Core context shared by every method. Changes are staged on it and written by
        /// SaveChangesAsync, so only entities loaded without AsNoTracking have their edits
        /// persisted.
        /// </summary>
        protected readonly ManagerContext _db;
        /// <summary>
        /// Supplies settings whose TrackLotInventory flag, together with an item's
        /// RequireLotNumber, decides whether lots are resolved at all. A null result makes the
        /// write methods return NotFound.
        /// </summary>
        protected readonly AppSetting.IAppSettingsService _appSettingsService;
        /// <summary>
        /// Provides the id and display name of the unknown location, which the add, adjust, import
        /// and move methods reject as a source or destination.
        /// </summary>
        protected readonly Locations.ILocationService _locationService;

        protected InventoryServiceBase(ManagerContext db, AppSetting.IAppSettingsService appSettingsService, Locations.ILocationService locationService) {
            _db = db;
            _appSettingsService = appSettingsService;
            _locationService = locationService;
        }

        /// <summary>
        /// Returns the total Quantity over the matching rows at the location for the item. With no
        /// matching rows SumAsync yields 0. Example: rows of 4 (lot 1), 6 (lot 2) and 3 (no lot)
        /// give 13 when not lot-filtered, or 4 when filtered for lot 1.
        /// </summary>
        public async Task<int> GetInventoryQuantityAsync(int locationId, int itemId, int? lotId) {
            var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            var lotRequired = await _db.ItemMasters.AsNoTracking().Where(i => i.Id == itemId).Select(i => i.RequireLotNumber).FirstOrDefaultAsync().ConfigureAwait(false);
            var query = _db.Inventories.AsNoTracking().Where(i => i.LocationId == locationId && i.ItemMasterId == itemId);
            // The lot filter applies only when the item requires lots and TrackLotInventory is on.
            // Otherwise all lots are summed, including null-lot rows. An unknown item reads
            // RequireLotNumber as false, so it is never lot-filtered.
            if (appSettings != null && appSettings.TrackLotInventory && lotRequired) {
                // lotId is a captured nullable variable, so EF Core compares it with null
                // semantics. Passing null for a lot-required item matches only the rows whose
                // LotId is null.
                query = query.Where(i => i.LotId == lotId);
            }

            return await query.SumAsync(i => i.Quantity).ConfigureAwait(false);
        }

        // Add wayward inventory with no associated system receive transaction
        public virtual async Task<ErrorOr<int>> AddInventoryAsync(Models.AddOrUpdateInventory data) {
            // Zero and negative amounts are rejected before anything is read, so every later path
            // only increases stock.
            if (data.Quantity <= 0) {
                return Error.Validation(description: "Can't add inventory. Requested amount must be greater than zero.");
            }

            // Null, empty and whitespace-only names are all rejected, because UpdatedBy is stamped
            // on every row this method writes.
            if (string.IsNullOrEmpty(data.UpdatedBy) || string.IsNullOrWhiteSpace(data.UpdatedBy)) {
                return Error.Validation(description: "User associated with the operation can't be blank.");
            }

            // The check uses only the id from the location service, so it runs before the location
            // row itself is loaded.
            var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
            if (data.LocationId == unknownLocationId) {
                return Error.Validation(description: "Can't perform inventory operations on the " + _locationService.GetUnknownLocationName() + " location.");
            }

            // Settings are required even for items without lots; a null result stops the add with
            // NotFound.
            var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (appSettings == null) {
                return Error.NotFound(description: "Could not resolve app settings.");
            }

            // The normalized lot number is written back onto the request object. That value is the
            // one used by the lot lookup and by any new Lot.
            data.LotNumber = data.LotNumber.NormalizeScan();

            // Stays null when lots don't apply, so the later row lookup targets the row that has
            // no lot.
            int? lotId = null;

            var item = await _db.ItemMasters.AsNoTracking().FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);
            if (item == null) {
                return Error.NotFound(description: "Could not find item.");
            }

            // Both conditions must hold. An item that requires lots while TrackLotInventory is off
            // is stored under the null lot like any other item.
            if (item.RequireLotNumber && appSettings.TrackLotInventory) {
                if (string.IsNullOrEmpty(data.LotNumber) || string.IsNullOrWhiteSpace(data.LotNumber)) {
                    return Error.Validation(description: "Lot number can't be blank.");
                }

                // Lots are looked up by number alone, not by item, so the same lot number used for
                // two items shares one Lot row.
                var lot = await _db.Lots.AsNoTracking().FirstOrDefaultAsync(l => l.LotNumber == data.LotNumber).ConfigureAwait(false);
                if (lot == null) {
                    // No lot found... create it
                    var now = DateTime.UtcNow;
                    // expiration starts at now, so an empty LotExpirationDateTime leaves the lot
                    // expiring at its creation time. A non-empty string must parse, or the whole
                    // add is rejected.
                    var expiration = now;
                    if (data.LotExpirationDateTime != string.Empty && !DateTime.TryParse(data.LotExpirationDateTime, out expiration)) {
                        return Error.Validation(description: "Lot expiration date is not valid.");
                    }
                    // A parsed expiration is converted with ToUniversalTime, so a string without a
                    // zone is read as local time. For example, 08:00 on a UTC+2 server is stored
                    // as 06:00 UTC.
                    lot = new Lot { LotNumber = data.LotNumber, UpdatedBy = data.UpdatedBy, ExpirationDate = data.LotExpirationDateTime != string.Empty ? expiration.ToUniversalTime() : now, UpdatedDateTime = now, CreatedDateTime = now };
                    _db.Lots.Add(lot);
                    // The new lot is committed on its own so lot.Id is known before the inventory
                    // lookup. It stays stored even if a later step returns an error.
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                }

                lotId = lot.Id;
            }

            // This query is tracked, unlike the reads above, so edits to an existing row are saved
            // by the final SaveChangesAsync. When lotId is null, EF Core matches the row whose
            // LotId is null.
            var inventory = await _db.Inventories.Where(i => i.LocationId == data.LocationId && i.ItemMasterId == item.Id && i.LotId == lotId).FirstOrDefaultAsync().ConfigureAwait(false);
            if (inventory != null) {
                // The current total and the added amount are checked with AddingWillOverflow
                // before the sum is assigned. A true result returns Conflict and leaves the row
                // unchanged.
                if (data.Quantity.AddingWillOverflow(inventory.Quantity)) {
                    return Error.Conflict(description: "Can't add inventory. Requested amount is too large.");
                }

                // OldQuantity keeps the total from before this add. For example, 10 on hand plus 5
                // leaves OldQuantity 10 and Quantity 15.
                inventory.OldQuantity = inventory.Quantity;
                inventory.Quantity += data.Quantity;
                inventory.UserId = data.UserId;
                inventory.UpdatedDateTime = DateTime.UtcNow;
                inventory.UpdatedBy = data.UpdatedBy;
            }
            else {
                // The location is loaded only when a new row is needed, so here it is the only
                // place a missing LocationId is reported as NotFound.
                var location = await _db.Locations.AsNoTracking().FirstOrDefaultAsync(l => l.Id == data.LocationId).ConfigureAwait(false);
                if (location == null) {
                    return Error.NotFound(description: "Could not find location.");
                }

                var now = DateTime.UtcNow;

                // CreateDateTime is the age used by the oldest-first loops in MoveInventoryAsync
                // and DeleteInventoryAsync; here it is set to now.
                inventory = new Inventory { LocationId = location.Id, ItemMasterId = item.Id, LotId = lotId, Quantity = data.Quantity, OldQuantity = 0, UserId = data.UserId, CreateDateTime = now, CreatedDateTime = now, UpdatedDateTime = now, UpdatedBy = data.UpdatedBy };
                _db.Inventories.Add(inventory);
            }

            // Any exception from the save is turned into a Failure result instead of propagating.
            try {
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception) {
                return Error.Failure(description: "Error adding inventory.");
            }

            return inventory.Id;
        }

        // Adjust inventory with no associated system adjust transaction
        public virtual async Task<ErrorOr<Success>> AdjustInventoryAsync(Models.AdjustInventory data) {
            // Zero is allowed here, unlike in the add methods, because it means removing the row.
            if (data.Quantity < 0) {
                return Error.Validation(description: "Can't adjust inventory. Requested amount must be greater than or equal to zero.");
            }

            if (string.IsNullOrEmpty(data.UpdatedBy) || string.IsNullOrWhiteSpace(data.UpdatedBy)) {
                return Error.Validation(description: "User associated with the operation can't be blank.");
            }

            var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
            if (data.LocationId == unknownLocationId) {
                return Error.Validation(description: "Can't perform inventory operations on the " + _locationService.GetUnknownLocationName() + " location.");
            }

            var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (appSettings == null) {
                return Error.NotFound(description: "Could not resolve app settings.");
            }

            data.LotNumber = data.LotNumber.NormalizeScan();

            // lotId starts as the caller's LotId and is replaced only when a lot number is
            // resolved. So for items outside lot tracking, and for a zero quantity matched by
            // number, the caller's LotId still picks the row.
            var lotId = data.LotId;

            var item = await _db.ItemMasters.AsNoTracking().FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);
            if (item == null) {
                return Error.NotFound(description: "Could not find item.");
            }

            if (item.RequireLotNumber && appSettings.TrackLotInventory) {
                // With LotMatchById the lot number is ignored, and no lot is looked up or created;
                // the caller's LotId is used as given.
                if (data.LotMatchById) {
                    lotId = data.LotId;
                }
                else {
                    // A blank number is rejected only for positive amounts. A zero adjust, which
                    // deletes, may omit it.
                    if ((string.IsNullOrEmpty(data.LotNumber) || string.IsNullOrWhiteSpace(data.LotNumber)) && data.Quantity > 0) {
                        return Error.Validation(description: "Lot number can't be blank.");
                    }

                    if (data.Quantity > 0) {
                        var lot = await _db.Lots.AsNoTracking().FirstOrDefaultAsync(l => l.LotNumber == data.LotNumber).ConfigureAwait(false);
                        if (lot == null) {
                            // No lot found... create it
                            var now = DateTime.UtcNow;
                            // Unlike in AddInventoryAsync, a lot created here gets no
                            // ExpirationDate.
                            lot = new Lot { LotNumber = data.LotNumber, UpdatedBy = data.UpdatedBy, UpdatedDateTime = now, CreatedDateTime = now };
                            _db.Lots.Add(lot);
                            await _db.SaveChangesAsync().ConfigureAwait(false);
                        }

                        lotId = lot.Id;
                    }
                }
            }

            // Tracked query. lotId may be null, which selects the row with no lot. For example, a
            // zero adjust for an untracked item with LotId null removes that item's no-lot row at
            // the location.
            var inventory = await _db.Inventories.Where(i => i.LocationId == data.LocationId && i.ItemMasterId == item.Id && i.LotId == lotId).FirstOrDefaultAsync().ConfigureAwait(false);

            // Zero with no matching row is an error rather than a no-op, so deleting an absent row
            // reports NotFound.
            if (data.Quantity == 0) {
                if (inventory == null) {
                    return Error.NotFound(description: "Could not find inventory to adjust.");
                }

                _db.Inventories.Remove(inventory);
            }
            else if (inventory != null) {
                // OldQuantity is rewritten even when the count is unchanged. A cycle count
                // confirming 12 on hand leaves OldQuantity 12 and Quantity 12, and stamps
                // LastCycleCountDateTime.
                inventory.OldQuantity = inventory.Quantity;
                inventory.UserId = data.UserId;
                inventory.UpdatedDateTime = DateTime.UtcNow;
                inventory.UpdatedBy = data.UpdatedBy;
                inventory.LastCycleCountDateTime = data.LastCycleCountDateTime;
                // Example: 12 on hand adjusted to 7 gives OldQuantity 12 and Quantity 7.
                if (data.Quantity != inventory.Quantity) {
                    inventory.Quantity = data.Quantity;
                }
            }
            else {
                var location = await _db.Locations.AsNoTracking().FirstOrDefaultAsync(l => l.Id == data.LocationId).ConfigureAwait(false);
                if (location == null) {
                    return Error.NotFound(description: "Could not find location.");
                }

                var now = DateTime.UtcNow;

                // A new row carries LastCycleCountDateTime from the request, just as an update to
                // an existing row does.
                inventory = new Inventory { LocationId = location.Id, ItemMasterId = item.Id, LotId = lotId, Quantity = data.Quantity, OldQuantity = 0, UserId = data.UserId, CreateDateTime = now, CreatedDateTime = now, UpdatedDateTime = now, UpdatedBy = data.UpdatedBy, LastCycleCountDateTime = data.LastCycleCountDateTime };
                _db.Inventories.Add(inventory);
            }

            // The removal, update or insertion is committed by this one save; an exception becomes
            // a Failure.
            try {
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception) {
                return Error.Failure(description: "Error adjusting inventory.");
            }

            return new Success();
        }

        // Add wayward inventory with a system receive history record (i.e. initial import or operation)
        public virtual async Task<ErrorOr<int>> ImportInventoryAsync(Models.ImportInventory data) {
            if (data.Quantity <= 0) {
                return Error.Validation(description: "Can't add inventory. Requested amount must be greater than zero.");
            }

            if (string.IsNullOrEmpty(data.UpdatedBy) || string.IsNullOrWhiteSpace(data.UpdatedBy)) {
                return Error.Validation(description: "User associated with the operation can't be blank.");
            }

            // All three strings are normalized and written back before the lookups that use them.
            data.Location = data.Location.NormalizeScan();
            data.ItemNumber = data.ItemNumber.NormalizeScan();
            data.LotNumber = data.LotNumber.NormalizeScan();

            // Both sides are compared after ToUpper, so a location typed in any letter case
            // matches.
            var location = await _db.Locations.AsNoTracking().FirstOrDefaultAsync(l => l.Name.ToUpper() == data.Location.ToUpper()).ConfigureAwait(false);
            if (location == null) {
                return Error.NotFound(description: "Could not find location, " + data.Location + ".");
            }

            // The unknown-location check comes after the lookup, because only the resolved
            // location's Id can be compared.
            var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
            if (location.Id == unknownLocationId) {
                return Error.Validation(description: "Can't perform inventory operations on the " + _locationService.GetUnknownLocationName() + " location.");
            }

            var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (appSettings == null) {
                return Error.NotFound(description: "Could not resolve app settings.");
            }

            int? lotId = null;
            // Declared outside the lot block so the history entry can read the lot number, or use
            // an empty string when no lot applies.
            Lot? lot = null;

            var item = await _db.ItemMasters.AsNoTracking().FirstOrDefaultAsync(i => i.ItemNumber.ToUpper() == data.ItemNumber.ToUpper()).ConfigureAwait(false);
            if (item == null) {
                return Error.NotFound(description: "Could not find item, " + data.ItemNumber + ".");
            }

            if (item.RequireLotNumber && appSettings.TrackLotInventory) {
                if (string.IsNullOrEmpty(data.LotNumber) || string.IsNullOrWhiteSpace(data.LotNumber)) {
                    return Error.Validation(description: "Lot number can't be blank.");
                }

                lot = await _db.Lots.AsNoTracking().FirstOrDefaultAsync(l => l.LotNumber == data.LotNumber).ConfigureAwait(false);
                if (lot == null) {
                    // No lot found... create it
                    var now = DateTime.UtcNow;
                    // A lot created by import gets no ExpirationDate.
                    lot = new Lot { LotNumber = data.LotNumber, UpdatedBy = data.UpdatedBy, UpdatedDateTime = now, CreatedDateTime = now };
                    _db.Lots.Add(lot);
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                }

                lotId = lot.Id;
            }

            var inventory = await _db.Inventories.Where(i => i.LocationId == location.Id && i.ItemMasterId == item.Id && i.LotId == lotId).FirstOrDefaultAsync().ConfigureAwait(false);
            if (inventory != null) {
                if (data.Quantity.AddingWillOverflow(inventory.Quantity)) {
                    return Error.Conflict(description: "Can't add inventory. Requested amount is too large.");
                }

                inventory.OldQuantity = inventory.Quantity;
                inventory.Quantity += data.Quantity;
                // Imported stock carries no user id, whether merged into an existing row or newly
                // created.
                inventory.UserId = null;
                inventory.UpdatedDateTime = DateTime.UtcNow;
                inventory.UpdatedBy = data.UpdatedBy;
                // A given ProductionDate replaces the row's CreateDateTime even when merging,
                // which moves the whole merged row's place in the oldest-first order used by moves
                // and deletes. For example, an older ProductionDate makes the row consumed first.
                inventory.CreateDateTime = data.ProductionDate ?? inventory.CreateDateTime;
            }
            else {
                var now = DateTime.UtcNow;
                // Without a ProductionDate, the new row's age is the import time.
                inventory = new Inventory { LocationId = location.Id, ItemMasterId = item.Id, LotId = lotId, Quantity = data.Quantity, OldQuantity = 0, UserId = null, CreateDateTime = data.ProductionDate ?? now, CreatedDateTime = now, UpdatedDateTime = now, UpdatedBy = data.UpdatedBy };
                _db.Inventories.Add(inventory);
            }

            try {
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception) {
                return Error.Failure(description: "Error adding inventory.");
            }

            // Added only after the inventory save succeeded. Qty1 is the row's new total and Qty2
            // its previous total, not the imported amount. Importing 5 onto 10 logs Qty1 "15" and
            // Qty2 "10"; a new row logs the amount and "0".
            _db.HistoryLogs.Add(new HistoryLog { Type = Dom.Entities.Enums.HistoryLogRecordType.InventoryAdd, RecordDateTime = DateTime.UtcNow, ItemNumber = item.ItemNumber, ItemDescription = item.ItemDescription, Lot = lot?.LotNumber ?? string.Empty, Location1 = location.Name, Qty1 = inventory.Quantity.ToString(), Qty2 = inventory.OldQuantity.ToString(), Notes = data.Notes });
            // This save is outside the try, so an exception here reaches the caller even though
            // the inventory change is already stored.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            return inventory.Id;
        }

        // Move inventory with no associated transfer transaction
        public virtual async Task<ErrorOr<Success>> MoveInventoryAsync(Models.MoveInventory data) {
            var prep = await PrepareMoveInventoryAsync(data).ConfigureAwait(false);
            if (prep.IsError) {
                return prep.Errors;
            }

            var srcLotId = prep.Value.SrcLotId;
            var dstLotId = prep.Value.DstLotId;

            // Retrieve inventory in FIFO order (unless tracking lots, then just pull that lot)
            var rowsToMove = _db.Inventories.Where(i => i.LocationId == data.SrcLocId && i.ItemMasterId == data.ItemId);
            // When lots are not tracked, every row of the item at the source is eligible, whatever
            // its lot. The moved amount lands in the destination row whose lot is the
            // preparation's DstLotId, which is not set in that case.
            if (prep.Value.LotTracked) {
                rowsToMove = rowsToMove.Where(i => i.LotId == srcLotId);
            }

            var qtyRemaining = data.Quantity;
            var fromInv = await rowsToMove.OrderBy(i => i.CreateDateTime).ToListAsync().ConfigureAwait(false);
            if (!fromInv.Any()) {
                return Error.Conflict(description: "No inventory found in source location.");
            }

            // The total is checked before any row is touched, so the loop below always brings the
            // remaining amount to zero.
            if (fromInv.Sum(i => i.Quantity) < data.Quantity) {
                return Error.Conflict(description: "Not enough inventory to move by the requested amount.");
            }

            // Consumes rows oldest first. With 5 (oldest) and 8 on hand and a move of 10, the
            // first row is removed leaving 5 to take; the second then drops to 3 and the loop
            // ends.
            foreach (var inv in fromInv) {
                if (qtyRemaining < 1) {
                    break;
                }

                if (inv.Quantity <= qtyRemaining) {
                    qtyRemaining -= inv.Quantity;
                    _db.Inventories.Remove(inv);
                }
                else {
                    inv.OldQuantity = inv.Quantity;
                    // A partly used row keeps its CreateDateTime, so it stays the oldest for the
                    // next move.
                    inv.Quantity -= qtyRemaining;
                    inv.UserId = data.UserId;
                    inv.UpdatedDateTime = DateTime.UtcNow;
                    inv.UpdatedBy = data.UpdatedBy;
                    qtyRemaining = 0;
                }
            }

            // Tracked lookup of the destination row. The whole requested amount goes to this
            // single row, even if it came from several source rows.
            var toInv = await _db.Inventories.Where(i => i.LocationId == data.DstLocId && i.ItemMasterId == data.ItemId && i.LotId == dstLotId).FirstOrDefaultAsync().ConfigureAwait(false);
            if (toInv != null) {
                // An overflow returns Conflict before the save, so no part of this move is written
                // to the database.
                if (data.Quantity.AddingWillOverflow(toInv.Quantity)) {
                    return Error.Conflict(description: "Can't move inventory. Requested amount is too large.");
                }

                toInv.OldQuantity = toInv.Quantity;
                toInv.Quantity += data.Quantity;
                toInv.UserId = data.UserId;
                toInv.UpdatedDateTime = DateTime.UtcNow;
                toInv.UpdatedBy = data.UpdatedBy;
            }
            else {
                // The destination location is checked only when a new destination row is needed.
                var location = await _db.Locations.AsNoTracking().FirstOrDefaultAsync(l => l.Id == data.DstLocId).ConfigureAwait(false);
                if (location == null) {
                    return Error.NotFound(description: "Could not find location to move to.");
                }

                var now = DateTime.UtcNow;

                // The moved stock gets a fresh CreateDateTime, so at the destination it counts as
                // newest regardless of its age at the source.
                toInv = new Inventory { LocationId = location.Id, ItemMasterId = data.ItemId, LotId = dstLotId, Quantity = data.Quantity, OldQuantity = 0, UserId = data.UserId, CreateDateTime = now, CreatedDateTime = now, UpdatedDateTime = now, UpdatedBy = data.UpdatedBy };
                _db.Inventories.Add(toInv);
            }

            // A null HistoryEntries list logs nothing. Each entry is copied field by field, with
            // the current time as RecordDateTime.
            foreach (var entry in data.HistoryEntries ?? Array.Empty<Models.MoveHistoryEntry>()) {
                _db.HistoryLogs.Add(new HistoryLog {
                    Type = entry.Type,
                    RecordDateTime = DateTime.UtcNow,
                    Location1 = entry.Location1,
                    Location2 = entry.Location2,
                    ItemNumber = entry.ItemNumber,
                    ItemDescription = entry.ItemDescription,
                    Qty1 = entry.Qty1,
                    User = entry.User,
                    Device = entry.Device,
                    Lot = entry.Lot,
                    Area1 = entry.Area1,
                    Area2 = entry.Area2,
                    Zone1 = entry.Zone1,
                    Zone2 = entry.Zone2,
                    ReasonCode = entry.ReasonCode,
                    Notes = entry.Notes
                });
            }

            // The source removals and edits, the destination row and the history entries are
            // committed together in this one save. The Failure error here includes the exception
            // message.
            try {
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception e) {
                return Error.Failure(description: "Error moving inventory: " + e.Message);
            }

            return new Success();
        }

        /// <summary>
        /// Validates a move and resolves its lot ids without touching inventory; the only write is
        /// creating a missing lot.
        /// </summary>
        protected async virtual Task<ErrorOr<Models.MoveInventoryPreparation>> PrepareMoveInventoryAsync(Models.MoveInventory data) {
            if (data.Quantity <= 0) {
                return Error.Validation(description: "Can't move inventory. Requested amount must be greater than zero.");
            }

            if (data.SrcLocId == data.DstLocId) {
                return Error.Validation(description: "Source location and destination location can't be the same.");
            }

            if (string.IsNullOrEmpty(data.UpdatedBy) || string.IsNullOrWhiteSpace(data.UpdatedBy)) {
                return Error.Validation(description: "User associated with the operation can't be blank.");
            }

            var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
            if (data.SrcLocId == unknownLocationId || data.DstLocId == unknownLocationId) {
                return Error.Validation(description: "Can't perform inventory operations on the " + _locationService.GetUnknownLocationName() + " location.");
            }

            var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (appSettings == null) {
                return Error.NotFound(description: "Could not resolve app settings.");
            }

            data.LotNumber = data.LotNumber.NormalizeScan();

            var item = await _db.ItemMasters.AsNoTracking().FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);
            if (item == null) {
                return Error.NotFound(description: "Could not find item.");
            }

            // Starts with LotTracked unset; only the lot branch below sets the preparation's
            // fields.
            var prep = new Models.MoveInventoryPreparation();
            if (item.RequireLotNumber && appSettings.TrackLotInventory) {
                if (string.IsNullOrEmpty(data.LotNumber) || string.IsNullOrWhiteSpace(data.LotNumber)) {
                    return Error.Validation(description: "Lot number can't be blank.");
                }

                var lot = await _db.Lots.AsNoTracking().FirstOrDefaultAsync(l => l.LotNumber == data.LotNumber).ConfigureAwait(false);
                if (lot == null) {
                    // No lot found... create it
                    var now = DateTime.UtcNow;
                    var expiration = now;
                    if (data.LotExpirationDateTime != string.Empty && !DateTime.TryParse(data.LotExpirationDateTime, out expiration)) {
                        return Error.Validation(description: "Lot expiration date is not valid.");
                    }
                    lot = new Lot { LotNumber = data.LotNumber, UpdatedBy = data.UpdatedBy, ExpirationDate = data.LotExpirationDateTime != string.Empty ? expiration.ToUniversalTime() : now, UpdatedDateTime = now, CreatedDateTime = now };
                    _db.Lots.Add(lot);
                    // As in AddInventoryAsync, the lot is committed at once so its Id is known. It
                    // remains even if the move later fails.
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                }

                prep.LotTracked = true;
                // NewlyTrackedLot moves stock stored without a lot into this lot: the source rows
                // are those with a null LotId, while the destination row gets the lot. For
                // example, 20 untracked units at A moved to B end up under this lot at B.
                prep.SrcLotId = data.NewlyTrackedLot ? null : lot.Id;
                prep.DstLotId = lot.Id;
            }

            return prep;
        }

        /// <summary>
        /// Empties a source location into a destination. Each source row is merged into the
        /// destination row with the same item and lot, or a new row is created. Returns one result
        /// per source row, holding the destination row's Id and the amount moved.
        /// </summary>
        public virtual async Task<ErrorOr<IReadOnlyList<Models.InvMoveComplete>>> MoveLocationInventoryAsync(int srcLocId, int dstLocId, int? userId) {
            // Bulk move of every inventory row at the source location; app settings and lots are not consulted.
            if (srcLocId == dstLocId) {
                return Error.Validation(description: "Source location and destination location can't be the same.");
            }

            var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
            if (srcLocId == unknownLocationId || dstLocId == unknownLocationId) {
                return Error.Validation(description: "Can't perform inventory operations on the " + _locationService.GetUnknownLocationName() + " location.");
            }

            // Pull every inventory row currently at the source location.
            var fromInv = await _db.Inventories.Where(i => i.LocationId == srcLocId)
                .ToListAsync().ConfigureAwait(false);

            if (!fromInv.Any()) {
                return Error.Conflict(description: "No inventory found in source location.");
            }

            // Resolve and validate the destination location up front; no point moving rows if it doesn't exist.
            var toLoc = await _db.Locations.AsNoTracking().FirstOrDefaultAsync(l => l.Id == dstLocId).ConfigureAwait(false);
            if (toLoc == null) {
                return Error.NotFound(description: "Could not find location to move to.");
            }

            // Load the destination rows once; each source row is matched against them by item and lot.
            var existingTo = await _db.Inventories.Where(i => i.LocationId == dstLocId).ToListAsync().ConfigureAwait(false);
            // One timestamp is used for all rows, so every new destination row gets the same
            // CreateDateTime.
            var now = DateTime.UtcNow;
            var results = new List<(Dom.Entities.Inventory toInv, int movedQty)>();
            foreach (var fromInv_item in fromInv) {
                // existingTo holds only the rows loaded before the loop; a destination row created
                // in an earlier iteration is not in it.
                var toInv = existingTo.FirstOrDefault(i => i.ItemMasterId == fromInv_item.ItemMasterId && i.LotId == fromInv_item.LotId);
                if (toInv != null) {
                    // An overflow on any row returns Conflict before the save, so nothing from
                    // this call is written to the database.
                    if (fromInv_item.Quantity.AddingWillOverflow(toInv.Quantity)) {
                        return Error.Conflict(description: "Can't move inventory. Requested amount is too large.");
                    }

                    toInv.OldQuantity = toInv.Quantity;
                    toInv.Quantity += fromInv_item.Quantity;
                    toInv.UserId = userId;
                    toInv.UpdatedDateTime = now;
                    // Rows touched here are stamped with the literal name "SYSTEM"; userId is
                    // stored separately and may be null.
                    toInv.UpdatedBy = "SYSTEM";
                    results.Add((toInv, fromInv_item.Quantity));
                }
                else {
                    // No matching destination row: carry the source row's item, lot and quantity into a new one.
                    var newRow = new Dom.Entities.Inventory {
                        LocationId = toLoc.Id,
                        ItemMasterId = fromInv_item.ItemMasterId,
                        LotId = fromInv_item.LotId,
                        Quantity = fromInv_item.Quantity,
                        OldQuantity = 0,
                        UserId = userId,
                        CreateDateTime = now,
                        CreatedDateTime = now,
                        UpdatedDateTime = now,
                        UpdatedBy = "SYSTEM"
                    };

                    _db.Inventories.Add(newRow);
                    // The entity itself is kept so its Id can be read after the save.
                    results.Add((newRow, fromInv_item.Quantity));
                }

                // Remove the source row regardless of whether we created or merged into a dest row:
                // every source row in this location gets consumed by the translocate.
                _db.Inventories.Remove(fromInv_item);
            }

            try {
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception) {
                return Error.Failure(description: "Error moving inventory.");
            }

            // Built after the save so new rows have their Ids. For example, source rows of 4 and
            // 6, merged into existing row 31 and into a new row, give entries (31, 4) and (new Id,
            // 6).
            var completes = new List<Models.InvMoveComplete>();
            foreach (var (toInv, movedQty) in results) {
                completes.Add(new Models.InvMoveComplete { DestInventoryId = toInv.Id, MovedQty = movedQty });
            }

            return completes;
        }

        /// <summary>
        /// Loads every inventory row into memory and removes each one. An empty table is reported
        /// as NotFound, not Success.
        /// </summary>
        public async Task<ErrorOr<Success>> DeleteAllInventoryAsync() {
            var inv = await _db.Inventories.ToListAsync().ConfigureAwait(false);
            if (!inv.Any()) {
                return Error.NotFound(description: "Could not find inventory.");
            }

            foreach (var i in inv) {
                _db.Inventories.Remove(i);
            }

            try {
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception) {
                return Error.Failure(description: "Error removing all inventory.");
            }

            return new Success();
        }

        /// <summary>
        /// The same pattern restricted to one location; any location id is accepted here.
        /// </summary>
        public async Task<ErrorOr<Success>> DeleteAllInventoryAtLocationAsync(int locationId) {
            var inv = await _db.Inventories.Where(i => i.LocationId == locationId).ToListAsync().ConfigureAwait(false);
            if (!inv.Any()) {
                return Error.NotFound(description: "Could not find inventory.");
            }

            foreach (var i in inv) {
                _db.Inventories.Remove(i);
            }

            try {
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception) {
                return Error.Failure(description: "Error removing inventory.");
            }

            return new Success();
        }

        /// <summary>
        /// Removes the item's rows of every lot at the location, including rows with no lot.
        /// </summary>
        public async Task<ErrorOr<Success>> DeleteAllInventoryForItemAtLocationAsync(int locationId, int itemId) {
            var inv = await _db.Inventories.Where(i => i.LocationId == locationId && i.ItemMasterId == itemId).ToListAsync().ConfigureAwait(false);
            if (!inv.Any()) {
                return Error.NotFound(description: "Could not find inventory.");
            }

            foreach (var i in inv) {
                _db.Inventories.Remove(i);
            }

            try {
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception) {
                return Error.Failure(description: "Error removing inventory.");
            }

            return new Success();
        }

        /// <summary>
        /// Blankness is checked before normalizing, and the lot must exist by number before any
        /// rows are searched.
        /// </summary>
        public async Task<ErrorOr<Success>> DeleteAllInventoryForItemLotAtLocationAsync(int locationId, int itemId, string lotNumber) {
            if (string.IsNullOrEmpty(lotNumber) || string.IsNullOrWhiteSpace(lotNumber)) {
                return Error.Validation(description: "Lot number can't be blank.");
            }

            lotNumber = lotNumber.NormalizeScan();

            // A missing lot and a lot with no rows here produce different NotFound messages.
            var lot = await _db.Lots.AsNoTracking().FirstOrDefaultAsync(l => l.LotNumber == lotNumber).ConfigureAwait(false);
            if (lot == null) {
                return Error.NotFound(description: "Could not find lot.");
            }

            var inv = await _db.Inventories.Where(i => i.LocationId == locationId && i.ItemMasterId == itemId && i.LotId == lot.Id).ToListAsync().ConfigureAwait(false);
            if (!inv.Any()) {
                return Error.NotFound(description: "Could not find inventory.");
            }

            foreach (var i in inv) {
                _db.Inventories.Remove(i);
            }

            try {
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception) {
                return Error.Failure(description: "Error removing inventory.");
            }

            return new Success();
        }

        /// <summary>
        /// Removes Quantity of an item from a location oldest first, optionally limited to one lot.
        /// </summary>
        public virtual async Task<ErrorOr<Success>> DeleteInventoryAsync(Models.DeleteInventory data) {
            if (data.Quantity <= 0) {
                return Error.Validation(description: "Can't remove inventory. Requested amount must be greater than zero.");
            }

            data.LotNumber = data.LotNumber.NormalizeScan();

            var inventoryQuery = _db.Inventories.Where(i => i.LocationId == data.LocationId && i.ItemMasterId == data.ItemId);

            int? lotId = null;
            // The lot filter depends only on whether a lot number was given, not on app settings
            // or the item's RequireLotNumber. Without one, rows of every lot are consumed.
            if (!string.IsNullOrEmpty(data.LotNumber)) {
                // The lot must have at least one inventory row for this item at any location. A
                // lot number known only for other items gives NotFound.
                var lot = await _db.Lots.AsNoTracking().FirstOrDefaultAsync(l => l.LotNumber == data.LotNumber && l.Inventories.Any(i => i.ItemMasterId == data.ItemId)).ConfigureAwait(false);
                if (lot == null) {
                    return Error.NotFound(description: "Could not find lot.");
                }

                lotId = lot.Id;
            }

            if (lotId != null) {
                inventoryQuery = inventoryQuery.Where(i => i.LotId == lotId);
            }

            // Retrieve inventory in FIFO order (unless tracking lots, then just pull that lot)
            var inv = await inventoryQuery.OrderBy(i => i.CreateDateTime).ToListAsync().ConfigureAwait(false);
            if (!inv.Any()) {
                return Error.NotFound(description: "Could not find inventory.");
            }

            // A shortage is reported before any row is changed.
            if (inv.Sum(i => i.Quantity) < data.Quantity) {
                return Error.Conflict(description: "Not enough inventory to complete the operation.");
            }

            var qtyRemaining = data.Quantity;
            // The same oldest-first consumption as MoveInventoryAsync: with 3 and 9 on hand and 5
            // to remove, the 3 is deleted and the 9 becomes 7.
            foreach (var i in inv) {
                if (qtyRemaining < 1) {
                    break;
                }

                if (i.Quantity <= qtyRemaining) {
                    qtyRemaining -= i.Quantity;
                    _db.Inventories.Remove(i);
                }
                else {
                    i.OldQuantity = i.Quantity;
                    i.Quantity -= qtyRemaining;
                    i.UserId = data.UserId;
                    i.UpdatedDateTime = DateTime.UtcNow;
                    // Partial reductions are stamped "SYSTEM" rather than a caller name, with
                    // UserId taken from the request.
                    i.UpdatedBy = "SYSTEM";
                    qtyRemaining = 0;
                }
            }

            // Removals and reductions are committed together by this one save; an exception
            // becomes a Failure.
            try {
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception) {
                return Error.Failure(description: "Error removing inventory.");
            }

            return new Success();
        }
    }
}
