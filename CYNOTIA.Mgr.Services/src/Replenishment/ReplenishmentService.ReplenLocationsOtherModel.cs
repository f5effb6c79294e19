/*
 * Handles replenishment work for one warehouse service: it lists replenishable locations grouped
 * by zone, lists the items stored at one named location, lists putaway tasks, and records an
 * incoming pallet as inventory plus a putaway task. The two listing methods that depend on
 * ownership first read the replenishment user's name from an app setting. They then look that user
 * up by normalized user name and filter stock to inventory that user owns. Pallet creation picks a
 * storage location and a destination slot, saves the inventory, and then saves the task in a
 * second call.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Cmn.Errors;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.SystemRules;
using CYNOTIA.Mgr.Services.Abst.Replenishment;
using CYNOTIA.Mgr.Services.Inventory.Abst;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment
{

    public partial class ReplenishmentService : IReplenishmentService
    {
        /// <summary>
        /// Returns one ReplenLocation per zone that has matching locations, or the not-set-up error
        /// when the setting or its user cannot be found.
        /// </summary>
        public async Task<ErrorOr<IEnumerable<ReplenLocation>>> GetReplenLocationsAsync(GetReplenLocations data)
        {
            // The replenishment user is configured by name in app settings; without that row there
            // is no owner to filter inventory by.
            var appSetting = await _uow.AppSettings
                .GetOneAsync(sp => sp.Name == SettingsKey.ReplenUser)
                .ConfigureAwait(false);

            if (appSetting == null)
            {
                return CynotiaErrors.Replenishment.ReplenishmentUserNotSetup;
            }

            // The setting value is normalized the same way as scans so it can match the stored
            // NormalizedUserName.
            var replenUser = await _uow.Users
                .GetOneAsync(u => u.NormalizedUserName == appSetting.Value.NormalizeScan())
                .ConfigureAwait(false);

            if (replenUser == null)
            {
                return CynotiaErrors.Replenishment.ReplenishmentUserNotSetup;
            }

            // The zone list is loaded only when a warehouse is given without a zone; in every
            // other case it stays null and the query's last branch is not taken.
            IEnumerable<int>? zoneIds = null;
            if (data.ZoneId == null && data.WarehouseId != null)
            {
                zoneIds = await _uow.Zones
                    .GetQueryable(z => z.WarehouseId == data.WarehouseId)
                    .Select(z => z.Id)
                    .ToListAsync()
                    .ConfigureAwait(false);

                if (zoneIds == null)
                {
                    return CynotiaErrors.Replenishment.ReplenishmentUserNotSetup;
                }
            }

            // Keeps active locations in replenishable zones that hold active stock owned by the
            // replenishment user. A null ZoneId and WarehouseId admit every zone; a ZoneId given
            // with or without a WarehouseId narrows to that one zone; a WarehouseId without a
            // ZoneId narrows to that warehouse's zones.
            var query = _uow.Locations
                .GetQueryable()
                .Where(l =>
                    l.Active &&
                    l.Zone.Replenish &&
                    l.Inventories.Any(i => i.Active && i.UserId == replenUser.Id) &&
                    ((data.ZoneId == null && data.WarehouseId == null) ||
                     (data.WarehouseId == null && l.ZoneId == data.ZoneId) ||
                     (data.WarehouseId != null && data.ZoneId != null && l.ZoneId == data.ZoneId) ||
                     (data.WarehouseId != null && data.ZoneId == null && zoneIds != null &&
                      zoneIds.Contains(l.ZoneId))))
                .GroupBy(g => g.ZoneId)
                .Select(
                    l => new ReplenLocation
                    {
                        Id = l.Key,
                        LocationCode = l.FirstOrDefault()!.Zone.Code,
                        LocationName = l.FirstOrDefault()!.Zone.Name,
                        Locations = l.Select(
                            ll => new ReplenLocationItem
                            {
                                ItemNumber = ll.Inventories.FirstOrDefault(x =>
                                        x.Active && x.UserId == replenUser.Id && x.ItemMaster != null)!.ItemMaster!
                                    .ItemNumber,
                                Description = ll.Inventories.FirstOrDefault(x =>
                                        x.Active && x.UserId == replenUser.Id && x.ItemMaster != null)!.ItemMaster!
                                    .ItemDescription ?? string.Empty,
                                ImageUrl = ll.Inventories.FirstOrDefault(x =>
                                        x.Active && x.UserId == replenUser.Id && x.ItemMaster != null)!.ItemMaster!
                                    .ImageUrl ?? string.Empty,
                                Quantity = ll.Inventories.FirstOrDefault(x =>
                                        x.Active && x.UserId == replenUser.Id && x.ItemMaster != null)!.Quantity
                            })
                    });

            // Each group's Id is the zone id, and its code and name come from the zone. Each
            // location in the group yields one item, read from its first active inventory that is
            // owned by the replenishment user and has an item master.
            var result = await query.ToListAsync()
                .ConfigureAwait(false);

            return result ?? [..result];
        }

        /// <summary>
        /// Looks up inventory rows by location name and returns them without any owner or active
        /// filter.
        /// </summary>
        public async Task<ErrorOr<IEnumerable<ReplenLocationItem>>> GetReplenLocationAsync(GetReplenInventory data)
        {
            // The incoming scan is normalized, so it matches only stored location names that are
            // in that same normalized form.
            data = data with { LocationName = data.LocationName.NormalizeScan() };

            var query = _uow.Inventories
                .Where(i => i.Location != null && i.Location.Name ==  data.LocationName)
                .Select(l => new ReplenLocationItem
                {
                    Id = l.Id,
                    ItemNumber = l.ItemMaster!.ItemNumber,
                    Description = l.ItemMaster!.ItemDescription ?? string.Empty,
                    ImageUrl = l.ItemMaster!.ImageUrl ?? string.Empty,
                    Quantity = l.Quantity
                });

            var result = await query.ToListAsync()
                .ConfigureAwait(false);
            
            return result is null ? ReplenishmentErrors.LocationNotFound : result;
        }

        /// <summary>
        /// Lists tasks for active locations that have both a location and an item master, ordered
        /// by priority and then by smallest quantity needed.
        /// </summary>
        public async Task<ErrorOr<IEnumerable<ReplenPutawayTask>>> GetReplenTasksAsync()
        {
            var appSetting = await _uow.AppSettings
                .GetOneAsync(sp => sp.Name == SettingsKey.ReplenUser)
                .ConfigureAwait(false);
            
            if (appSetting == null)
            {
                return CynotiaErrors.Replenishment.ReplenishmentUserNotSetup;
            }
            
            var replenUser = await _uow.Users
                .GetOneAsync(u => u.NormalizedUserName == appSetting.Value.NormalizeScan())
                .ConfigureAwait(false);

            if (replenUser == null)
            {
                return CynotiaErrors.Replenishment.ReplenishmentUserNotSetup;
            }

            // Priority is stored as a string (for example the ExtraHigh name), so the ordering
            // follows the database's string comparison, not enum order.
            var query = _uow.ReplenishmentTasks
                .GetQueryable(r => r.Location != null && r.ItemMaster != null && r.Location.Active)
                .OrderBy(r => r.Priority).ThenBy(r => r.QuantityNeeded)
                .Select(r => new ReplenPutawayTask
                {
                    Id = r.Id,
                    LocationName = r.Location!.Name,
                    ItemNumber = r.ItemMaster!.ItemNumber,
                    ItemDescription = r.ItemMaster!.ItemDescription ?? string.Empty,
                    Quantity = r.QuantityNeeded,
                    Priority = r.Priority!
                });

            var result = await query.ToListAsync()
                .ConfigureAwait(false);
            
            return result is null ? ReplenishmentErrors.LocationNotFound : result;
        }

        /// <summary>
        /// Creates inventory for the pallet only when a candidate visible location exists, but
        /// always adds the putaway task.
        /// </summary>
        public async Task CreateReplenInventory(ItemMaster itemMaster, string itemNumber, int palletQty, string createUpdateUser)
        {
            try
            {
                // Candidates are pickable VisComplete locations other than pick sequence 1,
                // ordered by pick sequence; a location with no inventory sums to 0.
                var visComplete = await _uow.Locations
                    .GetQueryable(l => l.Pickable && l.UsageType == UsageType.VisComplete &&
                                       l.PickSequence != 1)
                    .OrderBy(l => l.PickSequence)
                    .Select(l => new
                    {
                        Location = l,
                        totalQuantity = l.Inventories.Select(i => i.Quantity).Sum()
                    }).ToListAsync();
                
                // A destination slot must be non-pickable, not VisComplete, named with the fixed
                // prefix, and hold at most one inventory row; with no ordering, whichever match
                // comes back first is used.
                var emptyLoc = _uow.Locations
                    .GetWhere(l => !l.Pickable && l.UsageType != UsageType.VisComplete && l.Name.StartsWith("RA") &&
                                       l.Inventories.Count <= 1).FirstOrDefault();
                
                if (visComplete.Count > 0)
                {
                    // With no slot, the pallet goes to the first candidate. With a slot, it goes
                    // to the slot when the first candidate already holds stock. Example: if the
                    // first candidate totals 12 units, the slot is used; if it totals 0, the
                    // candidate is used.
                    var location = emptyLoc == null ? visComplete.FirstOrDefault()!.Location :  visComplete.FirstOrDefault()!.totalQuantity > 0 ? emptyLoc : visComplete.FirstOrDefault()!.Location ;
                    var inv = new Inventory()
                    {
                        LocationId = location!.Id,
                        Quantity = palletQty,
                        ItemMasterId = itemMaster.Id,
                        LineNumber = 0,
                        CreateUpdateUser = createUpdateUser
                    };
                    
                    _uow.Inventories.Add(inv);
                    // The inventory is saved here on its own, so it remains stored even if the
                    // later task save throws.
                    await _uow.SaveChangesAsync().ConfigureAwait(false);
                }

                // The task starts as an active, extra-high-priority putaway for the full pallet
                // quantity.
                var repTask = new ReplenishmentTask()
                {
                    CreateUpdateUser = createUpdateUser!,
                    CompletedDate = null,
                    ItemMasterId = itemMaster.Id,
                    ItemNumber = itemNumber,
                    OperationMode = OperationMode.PUTAWAY,
                    QuantityNeeded = palletQty,
                    Status = ReplenStatus.Active.ToString(),
                    Priority = ReplenPriority.ExtraHigh.ToString(),
                };
                
                // With no destination slot, the task is stored as inactive and has no destination
                // set.
                if(emptyLoc == null) 
                    repTask.Status  = ReplenStatus.InActive.ToString();
                else
                {
                    repTask.DestinationLocationId =  emptyLoc.Id;
                    repTask.DestinationLocationName = emptyLoc.Name;
                }
                
                _uow.ReplenishmentTasks.Add(repTask);
                
                await _uow.SaveChangesAsync().ConfigureAwait(false);
            }
            catch(Exception e)
            {
                // The error is written to the console and rethrown with `throw;` so callers still
                // see the original exception and stack trace.
                Console.WriteLine(e);
                throw;
            }
        }
    }
}
