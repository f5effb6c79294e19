/*
 * Completes a cycle count at one location for a given user and device. It first checks settings,
 * the user, the device, zone restrictions and the location's item and lot rules, then builds the
 * list of counts. Submitted counts are padded with zero counts for inventory the count covers but
 * did not mention, or with an EMPTY placeholder item when a location count finds nothing. With
 * AutoApplyCycleCounts off, the counts are stored as performed counts and earlier unreviewed ones
 * are replaced. With it on, they are applied through the inventory service, with history logs and
 * a host trigger. Last, the location's count time, user and status are updated.
 */
using Dapper;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.CycleCounts.Models;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;

namespace CYNOTIA.Mgr.Services.CycleCounts;

public partial class CycleCountService : ICycleCountService
{
    /// <summary>
    /// Returns an error for missing settings, user, user group, device or location, and for zone,
    /// multi-item, multi-lot, task-removal or lot-date problems. Otherwise it returns Success. Only
    /// one of the two trigger callbacks is used, chosen by the facility mode, and only on the
    /// auto-apply path.
    /// </summary>
    public async Task<ErrorOr<Success>> CompleteCycleCountAsync(int userId, int deviceId, PerformCycleCountModel data, Action<CycleCountComplete> legacyHostTrigger, Action<InventoryCycleCountComplete> newHostTrigger)
    {
        // Settings decide the facility mode, whether counts are applied or only recorded, and how
        // lots are tracked and dated, so nothing can proceed without them.
        AppSettings? appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (appSettings == null)
            return Error.NotFound("General.NotFound", "Could not resolve app settings.");

        // Facility mode changes the area name, turns on the multiple-lot check and selects the new
        // host trigger instead of the legacy one.
        bool completeWithFacility = appSettings.PerformOrderOperationsFrom == TabletAppType.CynotiaFulfillment;
        // The user supplies the name and id stamped on records and is passed on to the zone
        // restriction lookup.
        User? user = (await _userService.GetUserByIdAsync(userId).ConfigureAwait(false));

        if (user == null)
            return Error.NotFound("General.NotFound", "Could not find user.");

        if (user.UserGroup == null)
            return Error.NotFound("General.NotFound", "User not assigned to a user group.");

        foreach (CycleCountItemCount count in data.Counts)
        {
            // Lot numbers are normalized before any comparison, so the lot checks, inventory
            // matching and lot lookups below all see the same form of each lot number.
            count.LotNumber = count.LotNumber.NormalizeScan();
        }

        // Get Device data
        Device? device = await _db.Devices.FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);

        if (device == null)
            return Error.NotFound("General.NotFound", "Could not find user.");

        // Load Location and Inventory
        IIncludableQueryable<Location, Facility?> passLocation = _db.Locations
            .Include(l => l.Inventories)
                    .ThenInclude(i => i.ItemMaster)
            .Include(l => l.Inventories)
                    .ThenInclude(i => i.Lot)
            .Include(l => l.Area)
            .Include(l => l.Zone)
            .Include(l => l.Facility);

        // The included inventories, lots, area, zone and facility are read later for matching,
        // original quantities and log names. A missing location is only reported at the end of the
        // outer if.
        Location? location = await passLocation.FirstOrDefaultAsync(l => l.Id == data.LocationId).ConfigureAwait(false);

        // A non-empty result acts as the list of zones the user may count in. A location with no
        // zone, or a zone outside the list, is refused. An empty list allows every zone.
        int[] countRestrictedZones = await GetCountRestrictedZoneIdsAsync(user, completeWithFacility).ConfigureAwait(false);
        if (location != null)
        {
            // Verify location zone is not restricted by user zone
            if (countRestrictedZones.Length > 0 && (location.ZoneId == null || !countRestrictedZones.Contains(location.ZoneId.Value)))
            {
                // This check runs before the task is deleted or anything is written, so a refused
                // count leaves no changes behind.
                return Error.Conflict("General.Conflict", "Cannot complete Cycle Count due to zone restriction.");
            }

            // Only one item/lot at location
            if (!location.MultipleItems && data.Counts.Count > 1)
            {
                // The multiple-item check counts submitted entries, not distinct items. Two
                // entries for the same item with different lots are also refused here.
                return Error.Conflict("General.Conflict", "Multiple items not supported at location.");
            }

            // Only allow multiple lot ids under one item in one single location if flagged as such
            if (completeWithFacility && location.AllowMultipleLots == false)
            {
                // Blank lots are ignored. For example, item 5 counted with lots A and B is
                // refused, while item 5 with lot A twice, or with lot A and a blank lot, passes.
                bool multipleLots = data.Counts.Where(c => !string.IsNullOrWhiteSpace(c.LotNumber))
                                            .GroupBy(c => c.ItemId)
                                            .Any(g => g.Select(c => c.LotNumber).Distinct().Count() > 1);

                if (multipleLots == true)
                {
                    return Error.Validation("General.Validation", "Multiple lots not supported at location.");
                }
            }

            // In facility mode the log's area column carries the facility name, otherwise it
            // carries the area name.
            string? area = completeWithFacility ? location.Facility?.Name : location.Area?.Name;
            string? zone = location.Zone?.Name;

            List<CycleCountItemCount> counts = [];

            if (data.Counts.Count > 0)
            {
                // The submitted counts are the starting list, and zero counts for uncounted
                // inventory are appended below.
                counts.AddRange(data.Counts);
            }
            else if (data.ItemId.HasValue)
            {
                // A count with no entries but an ItemId records that item as counted at zero.
                counts.Add(new CycleCountItemCount { ItemId = data.ItemId.GetValueOrDefault(), QtyCounted = 0 });
            }

            CycleCountTask? task = null;
            if (data.TaskId.HasValue)
            {
                // If the task id does not resolve, task stays null, so the count is treated as a
                // first count with no group. The method still stays Standard, because it depends
                // only on TaskId being present.
                task = await _db.CycleCountTasks.FirstOrDefaultAsync(cc => cc.Id == data.TaskId).ConfigureAwait(false);
            }

            // Sending an ItemId makes this an item count, which zeroes only rows of the counted
            // items. Without it, this is a location count, which zeroes every row not mentioned.
            CycleCountTarget countTarget = data.ItemId.HasValue ? CycleCountTarget.Item : CycleCountTarget.Location;
            CycleCountMethod countMethod = data.TaskId.HasValue ? CycleCountMethod.Standard : CycleCountMethod.SpotCount;

            // This will be null unless it is part of Field counting where there are multiple count entries per item (CCF_FIELDCOUNTS)
            int? parentId = null;
            CycleCountType countType = CycleCountType.FirstCount;
            string group = string.Empty;
            if (task != null)
            {
                parentId = task.ParentCountId;
                // A task that points at a parent count produces a recount that is linked to that
                // parent through parentId.
                countType = task.ParentCountId != null ? CycleCountType.Recount : CycleCountType.FirstCount;
                group = task.Group;

                try
                {
                    // ExecuteDeleteAsync runs directly in the database, outside the change
                    // tracker. The task is therefore gone even if a later step returns an error.
                    await _db.CycleCountTasks.Where(c => c.Id == task.Id).ExecuteDeleteAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to remove completed task.");
                    // Only a failed task removal is caught here. Failures in later database calls
                    // propagate out of the method.
                    return Error.Failure("General.Failure", "Failed to remove completed task.");
                }
                // This flushes any pending tracked changes. The task row itself was already
                // removed by the delete above.
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }

            // Get item ids
            List<KeyValuePair<int, string>> itemLotKVPs = [];
            if (data.Counts.Count > 0)
            {
                // These item and lot pairs come from the normalized lot numbers and drive the
                // inventory matching below.
                itemLotKVPs.AddRange(data.Counts.AsEnumerable().Select(c => new KeyValuePair<int, string>(c.ItemId, c.LotNumber)));
            }
            else if (data.ItemId.HasValue)
            {
                // With no entries, the item is paired with a blank lot, which in the location
                // branch would match every lot of that item.
                itemLotKVPs.Add(new(data.ItemId.GetValueOrDefault(), string.Empty));
            }

            // Filter Inventory to requested items
            List<Inventory> filteredLocationInventory = [];
            if (countTarget == CycleCountTarget.Item)
            {
                // An item count adds a zero entry for each inventory row of a submitted item that
                // no submitted count matched. A blank submitted lot matches every lot of that item.
                filteredLocationInventory = location.Inventories.Where(i => itemLotKVPs.Any(k => k.Key == i.ItemMasterId) && !data.Counts.Any(c => c.ItemId == i.ItemMasterId && (string.IsNullOrWhiteSpace(c.LotNumber) || i.Lot?.LotNumber == c.LotNumber))).ToList();
            }
            else
            {
                // For example, suppose a location holds item 1 with lot A and item 2, and only
                // item 1 lot A is submitted. The item 2 row then gets a zero count.
                filteredLocationInventory = location.Inventories.Where(i => !itemLotKVPs.Any(k => k.Key == i.ItemMasterId && (string.IsNullOrWhiteSpace(k.Value) || i.Lot?.LotNumber == k.Value))).ToList();
            }

            if (filteredLocationInventory.Count > 0)
            {
                // Zero entries carry the row's LotId rather than a lot number. Later steps then
                // use that id directly and skip the lot lookup.
                counts.AddRange(filteredLocationInventory.Select(i => new CycleCountItemCount()
                {
                    ItemId = i.ItemMasterId,
                    QtyCounted = 0,
                    LotId = i.LotId
                }));
            }

            // Add out of location counts
            if (!counts.Any() && countTarget == CycleCountTarget.Location)
            {
                // This code path would normally not hit as we seed data on server start
                ItemMaster? empty = await _db.ItemMasters.FirstOrDefaultAsync(i => i.ItemNumber == "EMPTY").ConfigureAwait(false);
                // The EMPTY item is created once if missing, so a location count that found
                // nothing still records a count.
                if (empty == null)
                {
                    ItemMaster emptyItem = new() { ItemNumber = "EMPTY" };
                    _db.ItemMasters.Add(emptyItem);
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                    empty = emptyItem;
                }
                // The placeholder count has no lot, so its original quantity comes from rows with
                // no lot.
                counts.Add(new CycleCountItemCount()
                {
                    ItemId = empty.Id,
                    QtyCounted = 0,
                    RequireLotNumber = empty.RequireLotNumber
                });
            }

            List<int> itemIds = [];
            List<ItemMaster> items = [];
            if (counts.Count > 0)
            {
                // itemIds may repeat when one item has several lots. Contains in the query still
                // loads each item once, with its Client for the legacy client code.
                itemIds = counts.Select(c => c.ItemId).ToList();
                items = await _db.ItemMasters.Include(im => im.Client).Where(i => itemIds.Contains(i.Id)).ToListAsync().ConfigureAwait(false);

            }
            else if (data.ItemId.HasValue)
            {
                items = await _db.ItemMasters.Where(i => i.Id == data.ItemId).ToListAsync().ConfigureAwait(false);
            }

            // One timestamp is used for the location's last count time and for any lot created
            // below. The performed records and history logs take their own UtcNow.
            DateTime countedDateTime = DateTime.UtcNow;
            // With auto-apply off, counts are stored for review and inventory is not touched. With
            // it on, inventory is changed at once.
            if (!appSettings.AutoApplyCycleCounts)
            {
                List<int> dupCountIds = [];
                // Reassigning counts inside this loop does not change the list being walked, so
                // the loop still visits every original entry.
                foreach (CycleCountItemCount c in counts)
                {
                    ItemMaster? item = items.FirstOrDefault(i => i.Id == c.ItemId);
                    if (item == null)
                        continue;
                    
                    // This finds earlier counts of the item at the location. The parentId
                    // condition tests the local value, so when the task carried a parent count, no
                    // rows match.
                    List<int> countIds = await _db.CycleCountsPerformed.AsNoTracking().Where(dc => dc.LocationId == location.Id && dc.ItemMasterId == c.ItemId && parentId == null).Select(dc => dc.Id).ToListAsync().ConfigureAwait(false);
                    List<CycleCountPerformed> alreadyCounted = await _db.CycleCountsPerformed.AsNoTracking().Where(rc => rc.ParentCountId != null && countIds.Contains(rc.ParentCountId ?? 0)).ToListAsync().ConfigureAwait(false);
                    List<CycleCountTask> awaitingUpload = await _db.CycleCountTasks.AsNoTracking().Where(t => (task == null || t.Id != task.Id) && t.ParentCountId != null && t.ItemMasterId == item.Id && t.LocationId == location.Id).ToListAsync().ConfigureAwait(false);
                    // If a recount of those counts exists, or another recount task for the item
                    // and location is pending, every entry for that item is dropped from this
                    // submission.
                    if (alreadyCounted.Any() || awaitingUpload.Any())
                    {
                        counts = counts.Where(cnt => cnt.ItemId != c.ItemId).ToList();
                        if (counts.Any() == false)
                            break;
                    }
                    else
                    {
                        // Otherwise, the earlier counts of the item are collected so the new
                        // counts replace them.
                        dupCountIds.AddRange(countIds);
                    }
                }
                if (dupCountIds.Any())
                {
                    // These deletes also run straight in the database, before the replacement
                    // counts are added.
                    await _db.CycleCountsPerformed.Where(t => dupCountIds.Contains(t.Id)).ExecuteDeleteAsync().ConfigureAwait(false);
                }
                if (counts.Any())
                {
                    foreach (CycleCountItemCount c in counts)
                    {
                        ItemMaster? item = items.FirstOrDefault(i => i.Id == c.ItemId);
                        if (item == null)
                            continue;
                        
                        int? lotId = c.LotId;
                        int originalQty = 0;
                        // A lot is resolved by number only when lots are tracked, the item
                        // requires one, a number was sent and no LotId came with the entry.
                        if (appSettings.TrackLotInventory && item.RequireLotNumber && !string.IsNullOrEmpty(c.LotNumber) && !lotId.HasValue)
                        {
                            // The lot is matched by number alone, ignoring case and ignoring the
                            // item.
                            Lot? lot = await _db.Lots.FirstOrDefaultAsync(l => l.LotNumber.ToUpper() == c.LotNumber.ToUpper()).ConfigureAwait(false);
                            if (lot == null)
                            {
                                // When DefaultLotExpirationToCreatedDate is off, the expiration
                                // comes from parsing the submitted text; blank text gives the
                                // count time and text that is not a date is refused.
                                var expiration = countedDateTime;
                                if (!appSettings.DefaultLotExpirationToCreatedDate && !string.IsNullOrEmpty(c.LotExpirationDate) && !DateTime.TryParse(c.LotExpirationDate, out expiration))
                                    return Error.Validation("General.Validation", "Lot expiration date is not valid.");
                                // A new lot takes its expiration either from the count time or
                                // from the parsed date converted to UTC, depending on
                                // DefaultLotExpirationToCreatedDate.
                                var l = new Lot 
                                { 
                                    LotNumber = c.LotNumber, 
                                    ExpirationDate = appSettings.DefaultLotExpirationToCreatedDate ? countedDateTime : expiration.ToUniversalTime(), 
                                    CreatedDateTime = countedDateTime, 
                                    UpdatedBy = user.UserName, 
                                    UpdatedDateTime = countedDateTime 
                                };
                                _db.Lots.Add(l);

                                // Saving here gives the new lot its database id before the count
                                // record references it.
                                await _db.SaveChangesAsync().ConfigureAwait(false);

                                lotId = l.Id;
                            }
                            else
                            {
                                lotId = lot.Id;
                                
                            }
                        }
                        // Original quantity sums every matching row. A null lotId matches rows
                        // with no lot; for example, two such rows of item 3 holding 4 and 6 give
                        // 10.
                        originalQty = location.Inventories.Where(i => i.ItemMasterId == c.ItemId && lotId == i.LotId).Sum(i => i.Quantity);

                        // Each count is stored with the type, target and method worked out above,
                        // and with the task's parent id when it was a recount.
                        _db.CycleCountsPerformed.Add(new CycleCountPerformed()
                        {
                            CountType = countType,
                            CountTarget = countTarget,
                            CountMethod = countMethod,
                            Quantity = c.QtyCounted,
                            OriginalQuantity = originalQty,
                            Group = group ?? string.Empty,
                            CountedDateTime = DateTime.UtcNow,
                            LocationId = data.LocationId,
                            ItemMasterId = c.ItemId,
                            LotId = lotId,
                            UserId = user.Id,
                            ParentCountId = parentId
                        });

                        // History Mobile adjustment recording
                        _db.HistoryLogs.Add(new HistoryLog()
                        {
                            Type = HistoryLogRecordType.CycleCountPerformed,
                            User = user.UserName,
                            Device = device?.Name ?? string.Empty,
                            Qty1 = originalQty.ToString(),
                            Qty2 = c.QtyCounted.ToString(),
                            Location1 = location.Name,
                            Area1 = area,
                            Zone1 = zone,
                            ItemNumber = item?.ItemNumber ?? string.Empty,
                            ItemDescription = item?.ItemDescription ?? string.Empty,
                            Lot = c.LotNumber,
                            RecordDateTime = DateTime.UtcNow,
                            Notes = group
                        });
                        // Saving per entry keeps each count and its history log together, but
                        // entries saved earlier stay saved if a later entry fails.
                        await _db.SaveChangesAsync().ConfigureAwait(false);
                    }
                }
            }
            else
            {
                // On this path, a dropped or unknown item is skipped. A lot number that is not
                // found leaves lotId null and no lot is created here.
                foreach (CycleCountItemCount c in counts)
                {
                    ItemMaster? item = items.FirstOrDefault(i => i.Id == c.ItemId);
                    if (item == null)
                        continue;
                    
                    int? lotId = c.LotId;
                    int originalQty = 0;
                    // Unlike the review path, a lot number that does not match leaves lotId as
                    // sent, and inventory matching then looks for a row with no lot.
                    if (appSettings.TrackLotInventory && item.RequireLotNumber && !string.IsNullOrEmpty(c.LotNumber) && !lotId.HasValue)
                    {
                        // The lot is matched by number alone, ignoring case and ignoring the item.
                        Lot? lot = await _db.Lots.FirstOrDefaultAsync(l => l.LotNumber.ToUpper() == c.LotNumber.ToUpper()).ConfigureAwait(false);
                        if (lot != null)
                        {
                            lotId = lot.Id;
                        }
                    }

                    // Add View Inventory
                    Inventory? inventory = location.Inventories.FirstOrDefault(i => i.ItemMasterId == c.ItemId && lotId == i.LotId);
                    // Original quantity here is taken from one matching row only, not summed
                    // across rows.
                    if (inventory != null)
                    {
                        originalQty = inventory.Quantity;
                    }

                    // Note: We skip client events (in and out) here - They are caught in the inventory service. By passing the lot ID we'll pick up on lot validation as well inside the inventory service code.
                    if (originalQty >= 0 && inventory != null)
                    {
                        // An existing row is adjusted to the counted quantity. LotMatchById is
                        // true only when the entry arrived with its own LotId, not when the id was
                        // found by lot number.
                        await _inventoryService.AdjustInventoryAsync(new AdjustInventory()
                        {
                            ItemId = c.ItemId,
                            LocationId = location.Id, 
                            Quantity = c.QtyCounted,
                            LotMatchById = c.LotId.HasValue,
                            LotId = lotId,
                            LotNumber = c.LotNumber ?? string.Empty,
                            UserId = user?.Id, 
                            UpdatedBy = user?.UserName ?? string.Empty
                        });
                    }
                    else
                    {
                        // Add inventory record - We do not ignore client events here. This is a new record and we want to ensure that DITCs are honored in the event that they are configured.
                        await _inventoryService.AddInventoryAsync(new AddOrUpdateInventory()
                        {
                            ItemId = c.ItemId,
                            LocationId = location.Id,
                            Quantity = c.QtyCounted,
                            LotNumber = c.LotNumber ?? string.Empty,
                            LotExpirationDateTime = c.LotExpirationDate,
                            UserId = user?.Id,
                            UpdatedBy = user?.UserName ?? string.Empty
                        });
                    }

                    // History Mobile adjustment recording
                    _db.HistoryLogs.Add(new HistoryLog()
                    {
                        Type = HistoryLogRecordType.CycleCountPerformed,
                        User = user?.UserName ?? string.Empty,
                        Device = device?.Name ?? string.Empty,
                        Qty1 = originalQty.ToString(),
                        Qty2 = c.QtyCounted.ToString(),
                        Location1 = location.Name,
                        Area1 = area,
                        Zone1 = zone,
                        ItemNumber = item?.ItemNumber ?? string.Empty,
                        ItemDescription = item?.ItemDescription ?? string.Empty,
                        Lot = c.LotNumber,
                        RecordDateTime = DateTime.UtcNow,
                        Notes = group
                    });
                    // HistoryLog regular cycle count adjustment record
                    _db.HistoryLogs.Add(new HistoryLog()
                    {
                        Type = HistoryLogRecordType.CycleCountComplete,
                        User = user?.UserName ?? string.Empty,
                        Device = device?.Name ?? string.Empty,
                        Qty1 = originalQty.ToString(),
                        Qty2 = c.QtyCounted.ToString(),
                        Location1 = location.Name,
                        Area1 = area,
                        Zone1 = zone,
                        ItemNumber = item?.ItemNumber ?? string.Empty,
                        ItemDescription = item?.ItemDescription ?? string.Empty,
                        Lot = c.LotNumber,
                        RecordDateTime = DateTime.UtcNow,
                        Notes = group
                    });

                    // The facility mode sends ids, uids and facility details. The legacy trigger
                    // sends names, custom fields and the client prefix instead.
                    if (completeWithFacility)
                    {
                        // The trigger fires before this entry's history logs are saved, so a
                        // failure in the handler leaves them unsaved.
                        newHostTrigger?.Invoke(new InventoryCycleCountComplete
                        {
                            ItemNumber = item.ItemNumber,
                            ItemId = item.Uid,
                            Quantity = c.QtyCounted,
                            OldQuantity = originalQty,
                            LotNumber = c.LotNumber,
                            LocationName = location.Name,
                            LocationId = location.Uid,
                            ZoneName = location.Zone?.Name,
                            ZoneId = location.Zone?.Uid,
                            FacilityName = location.Facility?.Name,
                            FacilityId = location.FacilityId
                        });
                    }
                    else
                    {
                        legacyHostTrigger?.Invoke(new CycleCountComplete
                        {
                            ItemNumber = item?.ItemNumber ?? string.Empty,
                            ItemDescription = item?.ItemDescription ?? string.Empty,
                            Location = location.Name,
                            LocationType = location.LocType,
                            User = user?.UserName ?? string.Empty,
                            OldQuantity = originalQty,
                            NewQuantity = c.QtyCounted,
                            Area = location.Area?.Name ?? string.Empty,
                            CustomField1 = item?.CustomField1 ?? string.Empty,
                            CustomField2 = item?.CustomField2 ?? string.Empty,
                            CustomField3 = item?.CustomField3 ?? string.Empty,
                            CustomField4 = item?.CustomField4 ?? string.Empty,
                            ItemExternalId = item?.ExternalId ?? string.Empty,
                            Lot = c.LotNumber,
                            ClientCode = item?.Client?.Prefix ?? string.Empty
                        });
                    }

                    // This saves the two history logs for this entry. Inventory changes went
                    // through the inventory service calls above.
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                }
            }

            // Update location count details
            location.LastCycleCountDateTime = countedDateTime;
            // The location is stamped even when the review path dropped every entry, so a
            // submission that recorded nothing still counts as the last count.
            location.LastCycleCountUserId = user?.Id;
            // Resetting the status to None marks the location as no longer awaiting a count.
            location.CycleCountStatus = CycleCountStatus.None;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }
        else
        {
            // This is reached only after the settings, user, device and zone lookups have already
            // run.
            return Error.NotFound("General.NotFound", "Location not found.");
        }

        // Success does not mean every entry was stored, because dropped or unknown items are
        // skipped without an error.
        return Result.Success;
    }
}
