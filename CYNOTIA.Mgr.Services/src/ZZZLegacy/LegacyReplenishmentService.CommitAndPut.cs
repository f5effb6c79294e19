/*
 * Carries out legacy replenishment moves in two stages through the inventory service. The commit
 * stage moves each task's quantity from its own location into a replenishment location. The put
 * stage moves stock from a replenishment location into a destination location. Both stages check
 * their inputs and return ErrorOr errors before moving anything. For each successful move they add
 * a history log row, save through the shared _db context, and only then pass a completion message
 * to the caller-supplied host trigger. The commit stage also deletes the task rows whose moves
 * succeeded, and a separate lookup reports whether a lot number exists.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Mediator;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// LEGACY physical replenishment execution: moving stock from a location's
/// replenishment area to the primary pick location, based on the legacy
/// ReplenishmentTask model (created by the older engine). Retained alongside
/// the new ReplenishmentService until legacy tasks are fully drained.
/// </summary>
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    /// <summary>
    /// Pairs a flag for restricting a need calculation by area with the area ids to restrict to.
    /// </summary>
    private readonly record struct GetAggregateNeedData(bool RestrictByArea, IEnumerable<int> UserAreaIds);

    /// <summary>
    /// Partial success is allowed: tasks whose moves succeed are logged, deleted and reported to
    /// the host, while failed ones only add their errors to the result. For example, with three
    /// tasks where the second move fails, tasks one and three get log rows and host messages and
    /// are deleted, task two stays, and task two's errors are returned.
    /// </summary>
    public async Task<ErrorOr<Success>> CommitTasksAsync(LegacyCommitReplenTasksData data, Action<ReplenishmentPickComplete> pickCompleteHostTrigger)
    {
        Location? pickToLocation = await _db.Locations.AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == data.PickToLocationId)
            .ConfigureAwait(false);

        if (pickToLocation == null)
        {
            return Error.NotFound(description: "Pick to location not found");
        }

        // Only a location of type Replenish is accepted as the destination, so the commit cannot
        // put stock straight into an ordinary location.
        if (pickToLocation.LocType != LocationType.Replenish)
        {
            return Error.Conflict(description: "Pick to location is not a replenishment location");
        }

        // Load all referenced tasks and locations up-front so the per-task work
        // is pure in-memory; avoids N+1 queries inside the loop.
        var taskIds = data.Tasks.Select(t => t.Id).Distinct().ToList();
        // These are the tasks' source locations, and the log rows and host messages are named
        // after them.
        var pickLocIds = data.Tasks.Select(t => t.LocationId).Distinct().ToList();

        var dbTasks = await _db.ReplenishmentTasks
            .Include(rt => rt.ItemMaster)
            .AsNoTracking()
            .Where(t => taskIds.Contains(t.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        var dbLocs = await _db.Locations
            .Include(l => l.Area)
            .AsNoTracking()
            .Where(l => pickLocIds.Contains(l.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        Device? dev = await _db.Devices
            .AsNoTracking()
            .FirstOrDefaultAsync(d => d.Id == data.DeviceId)
            .ConfigureAwait(false);

        // The device is required, because its LastUserName stamps both the move and the log row.
        if (dev == null)
        {
            return Error.NotFound(description: "Device not found");
        }

        // Unlike the device, a missing user is tolerated; the host message then carries empty user
        // fields.
        User? user = await _db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == data.UserId).ConfigureAwait(false);

        // Host messages are held here and sent only after the database work below, so the host
        // never hears about a move whose log row was not saved.
        List<ReplenishmentPickComplete> pickCompleteMessages = new();
        List<Error> moveErrors = new();

        foreach (var task in data.Tasks)
        {
            // The time is taken once per task, so the log row's DateTime1 and RecordDateTime
            // always match.
            var createdDate = DateTime.UtcNow;

            var moveInventory = await _inventoryService.MoveInventoryAsync(new MoveInventory()
            {
                ItemId = task.ItemId,
                SrcLocId = task.LocationId,
                DstLocId = pickToLocation.Id,
                Quantity = task.CommitQty,
                LotNumber = task.LotNumber,
                NewlyTrackedLot = task.NewlyTrackedLot,
                LotExpirationDateTime = task.LotExpirationDateTime,
                UserId = data.UserId,
                UpdatedBy = dev.LastUserName,
            }).ConfigureAwait(false);

            bool success = false;
            // A failed move leaves success false and the task is skipped without a log row or host
            // message and kept; the loop continues and the method returns the move errors at the end.
            moveInventory.Switch(
                _ => { success = true; },
                errors => { moveErrors.AddRange(errors); taskIds.Remove(task.Id); });

                if (success)
                {
                    // Use pre-loaded task and location data instead of per-task queries.
                    ReplenishmentTask? dbTask = dbTasks.FirstOrDefault(t => t.Id == task.Id);
                    // Both lookups fall back to empty strings or the default location type when a
                    // requested id was not found in the preloaded lists, so a stale id still
                    // produces a log row.
                    Location? pickLoc = dbLocs.FirstOrDefault(l => l.Id == task.LocationId);

                    _db.HistoryLogs.Add(new HistoryLog()
                    {
                        Location1 = pickLoc?.Name ?? string.Empty,
                        Location2 = pickToLocation.Name,
                        ItemNumber = dbTask?.ItemMaster?.ItemNumber ?? string.Empty,
                        ItemDescription = dbTask?.ItemMaster?.ItemDescription ?? string.Empty,
                        Qty1 = task.CommitQty.ToString(),
                        User = dev.LastUserName,
                        Device = dev.Name,
                        DateTime1 = createdDate,
                        RecordDateTime = createdDate,
                        Lot = task.LotNumber,
                        Type = HistoryLogRecordType.ReplenPick
                    });

                    pickCompleteMessages.Add(new ReplenishmentPickComplete()
                    {
                        ItemNumber = dbTask?.ItemMaster?.ItemNumber ?? string.Empty,
                        ItemDescription = dbTask?.ItemMaster?.ItemDescription ?? string.Empty,
                        ItemCustomField1 = dbTask?.ItemMaster?.CustomField1 ?? string.Empty,
                        ItemCustomField2 = dbTask?.ItemMaster?.CustomField2 ?? string.Empty,
                        ItemCustomField3 = dbTask?.ItemMaster?.CustomField3 ?? string.Empty,
                        ItemCustomField4 = dbTask?.ItemMaster?.CustomField4 ?? string.Empty,
                        ItemExternalId = dbTask?.ItemMaster?.ExternalId ?? string.Empty,
                        Location = pickLoc?.Name ?? string.Empty,
                        LocationType = pickLoc?.LocType ?? default,
                        Area = pickLoc?.Area?.Name ?? string.Empty,
                        Quantity = task.CommitQty,
                        User = user?.UserName ?? string.Empty,
                        UserExternalId = user?.ExternalId ?? string.Empty,
                        Device = dev.Name,
                    });
                }

        }

        // A single save writes every log row queued by the loop.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Task rows are deleted by id for every id in the request except tasks whose move failed;
        // the delete runs after SaveChangesAsync, so a failure here leaves the history logs
        // written but the tasks still present.
        await _db.ReplenishmentTasks.Where((t) => taskIds.Contains(t.Id))
            .ExecuteDeleteAsync().ConfigureAwait(false);

        // Triggers run in request order. An exception from one would skip the later messages after
        // the database work is already done.
        foreach (ReplenishmentPickComplete bc in pickCompleteMessages)
        {
            pickCompleteHostTrigger(bc);
        }

        // The list of errors converts to an error result. Any move error therefore hides the
        // successes from the caller, even though they were committed.
        return moveErrors.Count > 0 ? moveErrors : new Success();
    }

    /// <summary>
    /// Bundles the settings for a backstock aggregation: need calculation type, depletion strategy,
    /// the items, and optional area and zone filters, each with a flag saying whether to apply it.
    /// </summary>
    private readonly record struct GetAggregateBackstockData(ReplenInventoryNeedCalculationType NeedCalc,
        ReplenBackstockDepletionStrategy DepleteStrategy, IEnumerable<ItemMaster> Items, bool FilterToAreas,
        IEnumerable<int> AreaIds, bool FilterToZones, IEnumerable<int> ZoneIds);

    /// <summary>
    /// Null or empty input is rejected. Otherwise the result is true exactly when a Lot row with
    /// that LotNumber exists, and no lot is created.
    /// </summary>
    public async Task<ErrorOr<bool>> LotVerifyScanAsync(string lotNumber)
    {
        if (string.IsNullOrEmpty(lotNumber))
        {
            return Error.Validation(description: "Lot number cannot be empty");
        }

        Lot? lot = await _db.Lots.FirstOrDefaultAsync(l => l.LotNumber == lotNumber).ConfigureAwait(false);

        return lot != null;
    }

    /// <summary>
    /// Because every member is required, a caller must set all eight in the object initializer or
    /// the code does not compile. An unused filter still needs its flag and an id collection.
    /// </summary>
    private readonly record struct CalculateEligibleItemsFromBackstockData
    {
        public required ReplenInventoryNeedCalculationType NeedCalc { get; init; }
        public required ReplenBackstockDepletionStrategy DepleteStrategy { get; init; }
        public required IEnumerable<int> ItemIds { get; init; }
        public required IEnumerable<int> HomeLocIds { get; init; }
        public required bool FilterToAreas { get; init; }
        public required IEnumerable<int> AreaIds { get; init; }
        public required bool FilterToZones { get; init; }
        public required IEnumerable<int> ZoneIds { get; init; }
    }



    /// <summary>
    /// Unlike the commit stage, this checks the source, destination and user before moving, then
    /// logs and reports a single move.
    /// </summary>
    public async Task<ErrorOr<Success>> CompletePutAsync(LegacyCompletePutData data, Action<ReplenishmentPutComplete> putCompleteHostTrigger)
    {
        if (data.FromLocId == data.ToLocId)
        {
            return Error.Conflict(description: "Cannot replenish location to itself");

        }

        // The user is mandatory here because its UserName is passed to the move as UpdatedBy.
        User? user = await _db.Users
                .FirstOrDefaultAsync(u => u.Id == data.UserId).ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound(description: "User not found");
        }

        Location? dstLoc =
            await _db.Locations
                .Include(l => l.Inventories)
                .Include(l => l.Area)
                .AsNoTracking()
                .FirstOrDefaultAsync(l => l.Id == data.ToLocId)
                .ConfigureAwait(false);

        if (dstLoc == null)
        {
            return Error.NotFound(description: "Location not found");
        }

        // If NOT multi-item location, ensure all items match pushed itemId

        if (!dstLoc.MultipleItems)
        {
            // Every loaded inventory row counts, whatever its quantity. A location holding item 7
            // accepts a put of item 7 but rejects item 9, and an empty location accepts any item.
            int[] itemIds = dstLoc.Inventories.Select(i => i.ItemMasterId).Distinct().ToArray();

            if (itemIds.Any() && !itemIds.Contains(data.ItemId))
            {
                return Error.Conflict(description: "Multiple items not supported at location");
            }

        }

        Location? srcLoc = await _db.Locations.AsNoTracking()
                .FirstOrDefaultAsync(l => l.Id == data.FromLocId).ConfigureAwait(false);

        if (srcLoc == null)
        {
            return Error.NotFound(description: "Replen location not found");
        }

        var createdDate = DateTime.UtcNow;

        // Move inventory from replenishment location to target location
        var moveInventory = await _inventoryService.MoveInventoryAsync(
            new MoveInventory()
            {
                ItemId = data.ItemId,
                SrcLocId = srcLoc.Id,
                DstLocId = dstLoc.Id,
                Quantity = data.Qty,
                NewlyTrackedLot = data.NewlyTrackedLot,
                LotNumber = data.LotNumber,
                LotExpirationDateTime = data.LotExpirationDateTime,
                UserId = data.UserId,
                UpdatedBy = user.UserName,
            }
        ).ConfigureAwait(false);

        bool success = false;

        // On a failed move the method returns the move's errors with no log and no host message.
        moveInventory.Switch(
            _ => { success = true; },
            _ => { return; });


        if (success)
        {
            // The device and item are only looked up after a successful move. Either one may be
            // missing, which leaves the matching log and message fields empty.
            Device? dev = await _db.Devices
                    .AsNoTracking()
                    .FirstOrDefaultAsync(d => d.Id == data.DeviceId)
                    .ConfigureAwait(false);

            ItemMaster? item = await _db.ItemMasters
                .AsNoTracking()
                .FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);

            _db.HistoryLogs.Add(new HistoryLog()
            {
                Location1 = srcLoc.Name,
                Location2 = dstLoc.Name,
                ItemNumber = item?.ItemNumber ?? string.Empty,
                Lot = data.LotNumber ?? string.Empty,
                ItemDescription = item?.ItemDescription ?? string.Empty,
                Qty1 = data.Qty.ToString(),
                User = dev?.LastUserName ?? string.Empty,
                Device = dev?.Name ?? string.Empty,
                DateTime1 = createdDate,
                RecordDateTime = createdDate,
                Type = HistoryLogRecordType.ReplenPut
            });

            // The save comes before the host trigger, so the host only hears about a put whose log
            // row is stored.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            putCompleteHostTrigger(new ReplenishmentPutComplete()
            {
                ItemNumber = item?.ItemNumber ?? string.Empty,
                ItemDescription = item?.ItemDescription ?? string.Empty,
                ItemCustomField1 = item?.CustomField1 ?? string.Empty,
                ItemCustomField2 = item?.CustomField2 ?? string.Empty,
                ItemCustomField3 = item?.CustomField3 ?? string.Empty,
                ItemCustomField4 = item?.CustomField4 ?? string.Empty,
                ItemExternalId = item?.ExternalId ?? string.Empty,
                Location = dstLoc.Name,
                LocationType = dstLoc.LocType,
                Area = dstLoc.Area?.Name ?? string.Empty,
                Quantity = data.Qty,
                User = user.UserName ?? string.Empty,
                UserExternalId = user.ExternalId ?? string.Empty,
                Device = dev?.Name ?? string.Empty,
            });
        }

        // The move's own result is returned as is, either Success or the inventory service's
        // errors.
        return moveInventory;

    }

    /// <summary>
    ///     aggregates - Consolidation requires a number of calculations
    ///     (as opposed to a simple summation of ReplenInventory records)
    /// </summary>
    private readonly struct ReplenAggregateNeedData
    {
        /// <summary>
        /// Sums keyed by an int id. The keys are filled by aggregation code not in this method.
        /// </summary>
        public Dictionary<int, int> OpenOrderSums { get; init; }

        public Dictionary<int, InventoryQuantity> AvailableInventorySums { get; init; }
    }

    /// <summary>
    /// A reference type, so an entry in AvailableInventorySums can be updated in place without
    /// writing it back to the dictionary.
    /// </summary>
    private class InventoryQuantity
    {
        public int AvailableQuantity { get; set; }
        public int BufferedQuantity { get; set; }
    }
}
