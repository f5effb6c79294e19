/*
 * Builds the list of inventory that can still be allocated to one pick ticket line within a
 * facility, in the order allocation should use it. A manual process keeps the order of its
 * manually prioritized query, while an auto process scores each record and sorts by score.
 * Outstanding quantities on other open pick lines for the same item are then totalled per location
 * and subtracted. Only records with a positive remainder are returned.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Allocation.Models;

namespace CYNOTIA.Mgr.Services.Allocation
{
    public partial class AllocationService : IAllocationService
    {
        private async Task<List<AvailableInventory>> GetAvailableInventoriesForUnivAndRnp(PickTicketLine line, Guid? facilityId, AllocationProcess allocProc)
        {
            // Without a facility nothing is queried and the result is an empty list.
            if (!facilityId.HasValue)
            {
                return [];
            }

            var AvailableInventories = new List<AvailableInventory>();

            // Any other process type leaves this empty, so the method returns an empty list.
            InventoryInfo[] inventoryInfos = [];
            // Collects the distinct locations of the candidates so the reservation query below
            // only looks at those locations.
            var locationIds = new HashSet<int>();

            if (allocProc is AllocationInventoryManualProcess manualProcess)
            {
                // The manual path assigns no score and keeps the order the base query returns.
                inventoryInfos = await this.ManuallyPrioritizedAvailableInventoriesBaseQuery(manualProcess, line.ItemMasterId, facilityId.Value).AsNoTracking()
                                                                                             .Select(i => new InventoryInfo { Inventory = i })
                                                                                             .ToArrayAsync().ConfigureAwait(false);

                foreach (var i in inventoryInfos)
                {
                    if (i.Inventory.LocationId.HasValue)
                    {
                        locationIds.Add(i.Inventory.LocationId.Value);
                    }
                }
            }
            else if (allocProc is AllocationInventoryAutoProcess autoProcess)
            {
                inventoryInfos = await this.AvailableInventoriesBaseQuery(autoProcess, line.ItemMasterId, facilityId.Value).AsNoTracking()
                                                                           .Select(i => new InventoryInfo { Inventory = i })
                                                                           .ToArrayAsync().ConfigureAwait(false);

                foreach (var i in inventoryInfos)
                {
                    if (i.Inventory.LocationId.HasValue)
                    {
                        locationIds.Add(i.Inventory.LocationId.Value);
                    }

                    // The score depends on the line's requested quantity, so the same inventory
                    // can rank differently for different lines.
                    i.Score = this.CalculateInventoryScore(autoProcess, i.Inventory, line.Quantity);
                }

                // OrderByDescending is stable, so records with equal scores keep their query
                // order.
                inventoryInfos = [.. inventoryInfos.OrderByDescending(i => i.Score)];
            }

            // Excludes the line being allocated, so its own earlier reservation does not reduce
            // what it can take.
            var allocatingLineId = line.Id;

            // Outstanding quantity per location is line quantity minus what has been picked so
            // far, counted only for lines that are not skipped or already picked. For example, a
            // line of 8 with picks of 3 reserves 5.
            var allocatedQtysByLoc = await this._db.PickTicketLines.AsNoTracking()
                                                                                    .Where(ptl => ptl.Id != allocatingLineId
                                                                                               && ptl.PickStatus != PickStatus.Skipped
                                                                                               && ptl.PickStatus != PickStatus.Picked
                                                                                               && ptl.PickStatus != PickStatus.PickedWithShortPicks
                                                                                               && ptl.ItemMasterId == line.ItemMasterId
                                                                                               && ptl.PickLocationId != null
                                                                                               && locationIds.Contains(ptl.PickLocationId.Value))
                                                                                    .GroupBy(ptl => ptl.PickLocationId.Value)
                                                                                    .Select(g => new { LocationId = g.Key, AllocatedQty = g.Sum(ptl => ptl.Quantity - ptl.Picks.Sum(p => p.Quantity)) })
                                                                                    .ToDictionaryAsync(x => x.LocationId, x => x.AllocatedQty).ConfigureAwait(false);

            foreach (var inv in inventoryInfos)
            {
                // Records without a location have nothing deducted.
                var allocatedQtyOnLocation = 0;
                if (inv.Inventory.LocationId.HasValue)
                {
                    if (allocatedQtysByLoc.TryGetValue(inv.Inventory.LocationId.Value, out var qty))
                    {
                        allocatedQtyOnLocation = qty;
                    }
                }

                // With 10 on hand and 4 reserved, 6 is offered. With 10 reserved, or more, the
                // record is dropped.
                if (allocatedQtyOnLocation < inv.Inventory.Quantity)
                {
                    AvailableInventories.Add(new AvailableInventory
                    {
                        ItemMasterId = inv.Inventory.ItemMasterId,
                        LocationId = inv.Inventory.LocationId.GetValueOrDefault(),
                        Location = inv.Inventory.Location,
                        AllocationSequence = inv.Inventory.Location.AllocationSequence,
                        CreateDateTime = inv.Inventory.CreateDateTime,
                        PickLast = inv.Inventory.Location.PickLast,
                        Quantity = inv.Inventory.Quantity - allocatedQtyOnLocation
                    });
                }
            }

            return AvailableInventories;
        }
    }
}
