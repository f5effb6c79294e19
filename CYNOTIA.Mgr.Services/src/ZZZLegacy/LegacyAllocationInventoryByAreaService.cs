/*
 * Assigns pick locations to open order lines from available stock, splitting a line when one stock
 * row cannot cover it. Each allocation pass keeps only the given line Ids with status 0 and no
 * pick location (or the unknown one). It orders them by order header sequence, header creation
 * time and line sequence, and groups them by item. Each line is matched against positive stock
 * rows sorted by allocation sequence and creation time; a shortfall trims the line to the row's
 * quantity and saves a new line for the rest. Still-unassigned lines are bulk-set to the unknown
 * location, and remainder lines are fed back into the same method until a pass makes no split.
 */
using System.Linq;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Allocation.Models;



namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Stock is looked up in the order header's area by the two area-based methods and in a
/// caller-given location list by the third; all three use the same split-and-recurse pattern.
/// </summary>
[Obsolete]
public  class LegacyAllocationInventoryByAreaService : LegacyAllocationServiceBase, ILegacyAllocationService
{
    public LegacyAllocationInventoryByAreaService(Microsoft.Extensions.Logging.ILogger<LegacyAllocationServiceBase> logger
        , ManagerContext db
        , IAppSettingsService  appSettingsService
        , ILegacyLocationService  locationService) : base(logger, db, appSettingsService, locationService)
    {

    }


    /// <summary>
    /// Returns the Ids of every line it visited, including ones left at the unknown location,
    /// followed by the Ids returned by the recursive pass over remainder lines.
    /// </summary>
    public override IEnumerable<int> AllocateOrderLines(IEnumerable<int> lineIds)
    {
        try
        {

            var allocated = new List<int>();

            // This Id counts as unassigned in both the filter and the final bulk update, so lines
            // already parked there are tried again.
            int unknownId = _locationService.GetUnknownLocationId();

            // Only Ids and item Ids are read here, grouped by item after the list is in memory;
            // within each item the lines keep the header-sequence, header-time, line-sequence
            // order because GroupBy preserves source order.
            var lines = _db.OrderDetails.Where(od => lineIds.Contains(od.Id) && od.Status == 0 && (od.PickLocationId == null || od.PickLocationId == unknownId)).OrderBy(od => od.OrderHeader.Sequence).ThenBy(od => od.OrderHeader.CreateDateTime).ThenBy(od => od.Sequence).Select(od => new { Id = od.Id, ItemMasterId = od.ItemMasterId }).ToList().GroupBy(od => od.ItemMasterId).ToDictionary(g => g.Key, g => g.Select(od => od.Id).ToList());


            // Collects each processed line Id for the return value, whether or not a location was
            // found.
            var loop = new List<int>();

            // Lines that end their turn without a real pick location; they are updated in one
            // statement after the loop.
            var remainingUnknownOrderLineIds = new HashSet<int>();
            foreach (var item in lines)
            {
                foreach (var orderLineId in item.Value)
                {

                    // The line is reloaded with its header because the area and the LIFO flag come
                    // from the header; First throws if the line is gone, which lands in the outer
                    // catch.
                    var od = _db.OrderDetails.Include(od=>od.OrderHeader).First(l => l.Id == orderLineId);
                    
                    var areaId = od.OrderHeader.AreaId;
                    // A header without an area gives no stock to search, so the line is skipped
                    // entirely: it is neither returned nor moved to the unknown location.
                    if (areaId == null) continue;

                    var remainingQuantity = od.Quantity;

                    List<AvailableInventory> aInvs = new();
                    // Rows with the lowest allocation sequence are always tried first; UseLIFO
                    // only decides whether newer or older rows win inside the same sequence.
                    if (od.OrderHeader.UseLIFO)
                        aInvs = GetAllAvailableInventories([od.ItemMasterId],areaId).Where(i => i.Quantity > 0).OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.CreateDateTime).ToList();
                    else
                        aInvs = GetAllAvailableInventories([od.ItemMasterId], areaId).Where(i => i.Quantity > 0).OrderBy(i => i.AllocationSequence).ThenBy(i => i.CreateDateTime).ToList();

                    // At most one row is consumed per line in this loop: both the full-fit and the
                    // split branch break out, so any further rows are left for the recursive pass.
                    foreach (var invItem in aInvs)
                    {

                        try
                        {
                            if (invItem.Quantity <= 0) continue;

                            if (remainingQuantity <= 0) break;

                            // Full fit, for example a line of 5 against a row of 8: the line takes
                            // the row's location and the row drops to 3 in this in-memory list.
                            if (remainingQuantity <= invItem.Quantity)
                            {
                                if (od.PickLocationId == null || od.PickLocationId == unknownId)
                                    od.PickLocationId = invItem.LocationId;
                                invItem.Quantity -= remainingQuantity;
                                break;
                            }

                            // Shortfall, for example a line of 10 against a row of 4: this line
                            // becomes 4 at the row's location, remainingQuantity becomes 6 and a
                            // new line of 6 is created below.
                            od.Quantity = invItem.Quantity;
                            od.PickLocationId = invItem.LocationId;
                            remainingQuantity -= invItem.Quantity;
                            invItem.Quantity = 0;

                            // The copy has no pick location set, so it passes the
                            // unassigned-location part of the filter when the recursive pass reads
                            // it.
                            var newOrderDetail = new OrderDetail
                            {
                                LineNumber = od.LineNumber,
                                LineValue = od.LineValue,
                                Notes = od.Notes,
                                Quantity = remainingQuantity,
                                Sequence = od.Sequence,
                                OrderHeaderId = od.OrderHeaderId,
                                ItemMasterId = od.ItemMasterId,
                                DeviceId = od.DeviceId,
                                OrderDetailPicks = new List<OrderDetailPick>(),
                                HostId = od.HostId,
                                PresentationPriority = od.PresentationPriority,
                                Color = od.Color,
                                BundleNumber = od.BundleNumber
                            };
                            _db.OrderDetails.Add(newOrderDetail);
                            // Saving here writes both the trimmed line and the new line, which
                            // gives the new line the Id that is collected next.
                            _db.SaveChanges();
                            allocated.Add(newOrderDetail.Id);
                            break;
                        }
                        catch (Exception ex)
                        {
                            // A failure on one stock row is logged and ends the whole call, so a
                            // split is never left half done.
                            _logger.LogError(ex, "Allocation Error");
                            throw;
                        }
                    }

                    // Persists the location set in the full-fit branch; after a split the line was
                    // already saved above.
                    _db.SaveChanges();
                    // Covers lines with no positive stock row in the area, whose location is still
                    // null or unknown.
                    if (od.PickLocationId == null || od.PickLocationId == unknownId)
                        remainingUnknownOrderLineIds.Add(od.Id);
                    loop.Add(orderLineId);
                }
            }

            // All the rest go to unknown
            if (remainingUnknownOrderLineIds.Any())
                 _db.OrderDetails.Where(od => remainingUnknownOrderLineIds.Contains(od.Id)).ExecuteUpdate(x => x.SetProperty(od => od.PickLocationId, od => unknownId));
            // Recursion ends once a pass creates no new lines, which needs each split to meet a
            // stock row smaller than what is left.
            if (allocated.Any())
            {
                // If the nested pass fails, its own catch returns an empty list, so this result
                // lacks the remainder Ids while this pass's saved changes remain.
                var additionalAllocations = AllocateOrderLines(allocated);
                loop.AddRange(additionalAllocations);
            }
            return loop;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Allocation Error");
            // Any failure returns an empty list. Changes already saved
            // before the failure stay in place.
            return Array.Empty<int>();
        }
    }
    /// <summary>
    /// Async twin of AllocateOrderLines with the same filter, ordering, split rule,
    /// unknown-location update and recursion.
    /// </summary>
    public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds)
    {
        try
        {

            var allocated = new List<int>();

            int unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);


            // The query is awaited into a list first and grouped by item afterwards, as in the
            // synchronous method.
            var lines = 
            await
            _db.OrderDetails
            
            .Where(od => lineIds.Contains(od.Id) && od.Status == 0 && (od.PickLocationId == null || od.PickLocationId == unknownId))
            .OrderBy(od => od.OrderHeader.Sequence)
            .ThenBy(od => od.OrderHeader.CreateDateTime)
            .ThenBy(od => od.Sequence)
            .Select(od => new { Id = od.Id, ItemMasterId = od.ItemMasterId })
            .ToListAsync().ConfigureAwait(false);

     var linesDict = lines.GroupBy(od => od.ItemMasterId).ToDictionary(g => g.Key, g => g.Select(od => od.Id).ToList());


            var loop = new List<int>();

            var remainingUnknownOrderLineIds = new HashSet<int>();
            foreach (var item in linesDict)
            {
                foreach (var orderLineId in item.Value)
                {

                    // FirstAsync throws when the line no longer exists; the outer catch then logs
                    // it and returns an empty list.
                    var od = await
                             _db.OrderDetails.Include(od=>od.OrderHeader)
                            .FirstAsync(l => l.Id == orderLineId).ConfigureAwait(false);
                    var areaId = od.OrderHeader.AreaId;
                    // Lines whose header has no area are skipped without being returned or moved
                    // to the unknown location.
                    if (areaId == null) continue;

                    var remainingQuantity = od.Quantity;

                    List<AvailableInventory> aInvs = new();
                    // Stock is read again for each line, so every line starts from the base
                    // method's current view of the area rather than from earlier in-memory
                    // decrements.
                    if (od.OrderHeader.UseLIFO)
                        aInvs = (await GetAllAvailableInventoriesAsync([od.ItemMasterId],areaId).ConfigureAwait(false)).Where(i => i.Quantity > 0).OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.CreateDateTime).ToList();
                    else
                        aInvs = ( await GetAllAvailableInventoriesAsync([od.ItemMasterId], areaId).ConfigureAwait(false)).Where(i => i.Quantity > 0).OrderBy(i => i.AllocationSequence).ThenBy(i => i.CreateDateTime).ToList();

                    foreach (var invItem in aInvs)
                    {

                        try
                        {
                            if (invItem.Quantity <= 0) continue;

                            if (remainingQuantity <= 0) break;

                            // Same full-fit rule as the synchronous method: only a
                            // still-unassigned line takes the row's location.
                            if (remainingQuantity <= invItem.Quantity)
                            {
                                if (od.PickLocationId == null || od.PickLocationId == unknownId)
                                    od.PickLocationId = invItem.LocationId;
                                invItem.Quantity -= remainingQuantity;
                                break;
                            }

                            // Split: the line shrinks to the row's quantity and a new line carries
                            // the remainder into the recursive pass.
                            od.Quantity = invItem.Quantity;
                            od.PickLocationId = invItem.LocationId;
                            remainingQuantity -= invItem.Quantity;
                            invItem.Quantity = 0;

                            var newOrderDetail = new OrderDetail
                            {
                                LineNumber = od.LineNumber,
                                LineValue = od.LineValue,
                                Notes = od.Notes,
                                Quantity = remainingQuantity,
                                Sequence = od.Sequence,
                                OrderHeaderId = od.OrderHeaderId,
                                ItemMasterId = od.ItemMasterId,
                                DeviceId = od.DeviceId,
                                OrderDetailPicks = new List<OrderDetailPick>(),
                                HostId = od.HostId,
                                PresentationPriority = od.PresentationPriority,
                                Color = od.Color,
                                BundleNumber = od.BundleNumber
                            };
                           _db.OrderDetails.Add(newOrderDetail);
                            // The save gives the new line its Id before it is collected for
                            // recursion.
                            await _db.SaveChangesAsync().ConfigureAwait(false);
                            allocated.Add(newOrderDetail.Id);
                            break;
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Allocation Error");
                            throw;
                        }
                    }

                // Persists a location set in the full-fit branch; a no-op when nothing changed.
                await  _db.SaveChangesAsync().ConfigureAwait(false);
                    if (od.PickLocationId == null || od.PickLocationId == unknownId)
                        remainingUnknownOrderLineIds.Add(od.Id);
                    loop.Add(orderLineId);
                }
            }

            // All the rest go to unknown
            if(remainingUnknownOrderLineIds.Any())
                await _db.OrderDetails.Where(od => remainingUnknownOrderLineIds.Contains(od.Id)).ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => unknownId)).ConfigureAwait(false);
            // Remainder lines are allocated by awaiting this method again; a failure there yields
            // an empty list and leaves this pass's changes saved.
            if (allocated.Any())
            {
                var additionalAllocations = await AllocateOrderLinesAsync(allocated).ConfigureAwait(false);
                loop.AddRange(additionalAllocations);
            }
            return loop;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Allocation Error");
            // On any failure the caller gets an empty list; saves made earlier in this call are
            // not undone.
            return Array.Empty<int>();
        }
    }
    /// <summary>
    /// Allocates against the given location Ids instead of the header's area; errors are logged and
    /// turned into an empty list.
    /// </summary>
    public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
    {
        try
        {
            return await DoAllocateOrderLinesAsync(lineIds, locIds);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Allocation Error");
            return Array.Empty<int>();
        }

    }
    /// <summary>
    /// Returns the Ids of the lines it ran, with those of the split-off lines from the recursive
    /// passes.
    /// </summary>
    private async Task<IEnumerable<int>> DoAllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
    {
        try
        {

            var allocated = new List<int>();
            var loop = new List<int>();

            // The unknown location's Id, used both to find unassigned lines and as the value they
            // are parked on.
            int dummyLocId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

            // The read is untracked because it only supplies Ids; each line is loaded again with
            // tracking before it is changed.
            var q = _db.OrderDetails.AsNoTracking()
                 .Where(od => lineIds.Contains(od.Id) &&
                     od.Status == 0 &&
                     (od.PickLocationId == null || od.PickLocationId == dummyLocId)
                     );
            var lines = await
                q.OrderBy(od => od.OrderHeader.Sequence)
                .ThenBy(od => od.OrderHeader.CreateDateTime)
                .ThenBy(od => od.Sequence)
                .Select(od => new { Id = od.Id, ItemMasterId = od.ItemMasterId })
                .ToListAsync().ConfigureAwait(false);


            // Groups line Ids by item in first-seen order, keeping the query's ordering inside
            // each group.
            var iArr =
            lines.GroupBy(od => od.ItemMasterId).Select(od => new { ItemMasterId = od.Key, LineIds = od.Select(a => a.Id) }).ToArray();

            // Lines to set to the unknown location at the end.
            var unknowns = new List<int>();


            foreach (var it in iArr)
            {
              // Stock for the item across all the given locations, read once before its first line
              // and again after each line.
              var aInvs =
            #pragma warning disable CS0618 // Type or member is obsolete
            (await GetAvailableInventoriesAsync(it.ItemMasterId, locIds)).Where(i => i.Quantity > 0).ToList();
            #pragma warning restore CS0618 // Type or member is obsolete

                foreach (var lineId in it.LineIds)
                {
                        // With no positive stock left for the item, the line is marked unknown
                        // without being loaded and is not added to the returned list.
                        if (aInvs == null || aInvs.Count < 1)
                        {
                            unknowns.Add(lineId);
                            continue;
                        }

                        // A line that cannot be found is marked unknown instead of throwing.
                        var od = await
                        _db.OrderDetails.Include(od => od.OrderHeader)
                        .FirstOrDefaultAsync(l => l.Id == lineId);
                        if (od == null)
                        {
                            unknowns.Add(lineId);
                            continue;
                        }


                    var remainingQuantity = od.Quantity;


                    // Sorting happens per line because each line's header decides between
                    // newest-first and oldest-first within an allocation sequence.
                    List<AvailableInventory> allI = new();
                        if (od.OrderHeader.UseLIFO)
                            allI = aInvs.Where(i => i.Quantity > 0).OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.CreateDateTime).ToList();
                        else
                            allI = aInvs.Where(i => i.Quantity > 0).OrderBy(i => i.AllocationSequence).ThenBy(i => i.CreateDateTime).ToList();
                        foreach (var invItem in allI)
                        {

                            try
                            {
                                if (invItem.Quantity <= 0) continue;

                                if (remainingQuantity <= 0) break;

                                // Full fit: an unassigned line takes the row's location and the
                                // row's in-memory quantity drops by the line's quantity.
                                if (remainingQuantity <= invItem.Quantity)
                                {
                                    if (od.PickLocationId == null || od.PickLocationId == dummyLocId)
                                        od.PickLocationId = invItem.LocationId;
                                    invItem.Quantity -= remainingQuantity;
                                    break;
                                }

                                // Split, as in the area-based methods: trim this line to the row
                                // and save a new line holding the rest.
                                od.Quantity = invItem.Quantity;
                                od.PickLocationId = invItem.LocationId;
                                remainingQuantity -= invItem.Quantity;
                                invItem.Quantity = 0;

                                var newOrderDetail = new OrderDetail
                                {
                                    LineNumber = od.LineNumber,
                                    Notes = od.Notes,
                                    Quantity = remainingQuantity,
                                    Sequence = od.Sequence,
                                    OrderHeaderId = od.OrderHeaderId,
                                    ItemMasterId = od.ItemMasterId,
                                    DeviceId = od.DeviceId,
                                    OrderDetailPicks = new List<OrderDetailPick>(),
                                    HostId = od.HostId,
                                    LineValue = od.LineValue,
                                    PresentationPriority = od.PresentationPriority,
                                    Color = od.Color,
                                    BundleNumber = od.BundleNumber
                                };
                                _db.OrderDetails.Add(newOrderDetail);
                                // Saves the trimmed line and the new one, so the new line's Id is
                                // available for the recursive pass.
                                await _db.SaveChangesAsync();

                                allocated.Add(newOrderDetail.Id);
                                break;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Allocation Error");
                                throw;
                            }
                        }

                        // Persists a location chosen in the full-fit branch.
                        await _db.SaveChangesAsync();

                    #pragma warning disable CS0618 // Type or member is obsolete
                    // Fresh read after the saves; the next line of this item builds its sorted
                    // list from this result.
                    var aInvsByLoc = await GetAvailableInventoriesAsync(it.ItemMasterId, locIds);
                    #pragma warning restore CS0618 // Type or member is obsolete

                        aInvs = aInvsByLoc.Where(i => i.Quantity > 0).ToList();

                        // Lines that found no row keep a null or unknown location and are parked
                        // on the unknown location later.
                        if (od.PickLocationId == null || od.PickLocationId == dummyLocId)
                            unknowns.Add(od.Id);
                        loop.Add(lineId);
                    



                }
            }
            // One bulk update sets every collected line to the unknown location without going
            // through the change tracker.
            if (unknowns.Count > 0)
            {
                await _db.OrderDetails.Where(od => unknowns.Contains(od.Id)).ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => dummyLocId)).ConfigureAwait(false);
            }
            if (allocated.Any())
            {
                // Remainder lines from splits are allocated by recursion against the same
                // locations. Their Ids are appended to the result.
                loop.AddRange(await DoAllocateOrderLinesAsync(allocated, locIds));
            }
            // Ids of loaded lines in processing order, followed by Ids from the remainder passes.
            return loop;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Allocation Error");
            return Array.Empty<int>();
        }
    }
}
