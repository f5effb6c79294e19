/*
 * Base for legacy allocation strategies. Subclasses implement the AllocateOrderLines overloads,
 * and this class turns batch, order and reallocation requests into ordered lists of order line ids
 * for them. Reallocation always unallocates first and then allocates the same set, so freed lines
 * are already marked NeedsAllocation when the strategy runs. Unallocation is a bulk database
 * update that clears PickLocationId and sets NeedsAllocation, but only on lines with no recorded
 * pick and no active pick. The inventory helpers give subclasses per-location availability for an
 * item: stock minus what open allocated lines already claim.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Allocation.Models;
using CYNOTIA.Mgr.Services.AppSetting;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// What the legacy allocation strategies share: each strategy decides how order lines get a pick
/// location (AllocateOrderLines*); batches, orders and reallocation are answered here by collecting
/// the lines and handing them to the strategy. Unallocation clears the pick location of lines that
/// have no pick yet and no active pick, and marks them as needing allocation.
/// </summary>
[Obsolete]
public abstract class LegacyAllocationServiceBase : ILegacyAllocationService
{
    protected readonly ILogger<LegacyAllocationServiceBase> _logger;
    protected readonly ManagerContext _db;
    protected readonly IAppSettingsService _appSettingsService;
    /// <summary>
    /// Shared with subclasses; the location service supplies the unknown location id that
    /// availability leaves out.
    /// </summary>
    protected readonly ILegacyLocationService _locationService;

    protected LegacyAllocationServiceBase(ILogger<LegacyAllocationServiceBase> logger, ManagerContext db, IAppSettingsService appSettingsService, ILegacyLocationService locationService)
    {
        _logger = logger;
        _db = db;
        _appSettingsService = appSettingsService;
        _locationService = locationService;
    }

    /// <summary>
    /// Order sequence first, then order, then line number.
    /// </summary>
    public virtual IOrderedQueryable<OrderDetail> ApplyOrderLineOrdering(IQueryable<OrderDetail> query) =>
        query.OrderBy(od => od.OrderHeader.Sequence).ThenBy(od => od.OrderHeaderId).ThenBy(od => od.LineNumber);

    /// <summary>
    /// Strategies receive line ids in the order the caller supplies. The overload with locIds
    /// restricts the candidate locations and is the one the cell and zone batch methods use.
    /// </summary>
    public abstract IEnumerable<int> AllocateOrderLines(IEnumerable<int> lineIds);
    public abstract Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds);
    public abstract Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds);

    /// <summary>
    /// Ids of every line on the batch's orders, in ApplyOrderLineOrdering order; a subclass that
    /// overrides that ordering changes the order in which lines reach the strategy.
    /// </summary>
    private IQueryable<int> BatchLines(int batchId) =>
        ApplyOrderLineOrdering(_db.OrderDetails.Where(od => od.OrderHeader.BatchId == batchId)).Select(od => od.Id);

    private IQueryable<int> OrderLines(int orderHeaderId) =>
        ApplyOrderLineOrdering(_db.OrderDetails.Where(od => od.OrderHeaderId == orderHeaderId)).Select(od => od.Id);

    /// <summary>
    /// The ids are materialised first so the strategy gets a plain list, not a live query.
    /// </summary>
    public IEnumerable<int> AllocateBatch(int batchId) => AllocateOrderLines(BatchLines(batchId).ToList());

    public async Task<IEnumerable<int>> AllocateBatchAsync(int batchId) =>
        await AllocateOrderLinesAsync(await BatchLines(batchId).ToListAsync().ConfigureAwait(false)).ConfigureAwait(false);

    /// <summary>
    /// Allocates the batch from the locations of one cell only.
    /// </summary>
    public async Task<IEnumerable<int>> AllocateCellBatchAsync(int batchId, int cellId)
    {
        // A cell that does not exist, or has no locations, yields an empty list, which is still
        // passed on as the location filter.
        List<int> locIds = await _db.CellPickCells.Where(c => c.Id == cellId).SelectMany(c => c.Locations.Select(l => l.Id)).ToListAsync().ConfigureAwait(false);
        return await AllocateOrderLinesAsync(await BatchLines(batchId).ToListAsync().ConfigureAwait(false), locIds).ConfigureAwait(false);
    }

    /// <summary>
    /// Allocates the batch from the locations of one zone only.
    /// </summary>
    public async Task<IEnumerable<int>> AllocateFullOrderZoneBatchAsync(int batchId, int zoneId)
    {
        // Every location whose ZoneId matches; as with cells, an empty list is passed on
        // unchanged.
        List<int> locIds = await _db.Locations.Where(l => l.ZoneId == zoneId).Select(l => l.Id).ToListAsync().ConfigureAwait(false);
        return await AllocateOrderLinesAsync(await BatchLines(batchId).ToListAsync().ConfigureAwait(false), locIds).ConfigureAwait(false);
    }

    public IEnumerable<int> AllocateOrder(int orderHeaderId) => AllocateOrderLines(OrderLines(orderHeaderId).ToList());

    public async Task<IEnumerable<int>> AllocateOrderAsync(int orderHeaderId) =>
        await AllocateOrderLinesAsync(await OrderLines(orderHeaderId).ToListAsync().ConfigureAwait(false)).ConfigureAwait(false);

    /// <summary>
    /// Unallocation comes first so the cleared lines are marked NeedsAllocation when AllocateBatch
    /// runs; lines with picks or an active pick keep their location.
    /// </summary>
    public IEnumerable<int> ReallocateBatch(int batchId)
    {
        UnallocateBatch(batchId);
        return AllocateBatch(batchId);
    }

    public async Task<IEnumerable<int>> ReallocateBatchAsync(int batchId)
    {
        await UnallocateBatchAsync(batchId).ConfigureAwait(false);
        return await AllocateBatchAsync(batchId).ConfigureAwait(false);
    }

    public IEnumerable<int> ReallocateOrder(int orderHeaderId)
    {
        UnallocateOrder(orderHeaderId);
        return AllocateOrder(orderHeaderId);
    }

    public async Task<IEnumerable<int>> ReallocateOrderAsync(int orderHeaderId)
    {
        await UnallocateOrderAsync(orderHeaderId).ConfigureAwait(false);
        return await AllocateOrderAsync(orderHeaderId).ConfigureAwait(false);
    }

    public IEnumerable<int> ReallocateDetailLines(IEnumerable<int> lineIds)
    {
        // Materialised once so exactly the same ids are unallocated and then allocated, even when
        // lineIds is a lazy sequence.
        var ids = lineIds.ToList();
        UnallocateDetailLines(ids);
        return AllocateOrderLines(ids);
    }

    public async Task<IEnumerable<int>> ReallocateDetailLinesAsync(IEnumerable<int> lineIds)
    {
        var ids = lineIds.ToList();
        await UnallocateDetailLinesAsync(ids).ConfigureAwait(false);
        return await AllocateOrderLinesAsync(ids).ConfigureAwait(false);
    }

    public virtual void UnallocateBatch(int batchId) => Unallocate(_db.OrderDetails.Where(od => od.OrderHeader.BatchId == batchId));

    public virtual Task UnallocateBatchAsync(int batchId) => UnallocateAsync(_db.OrderDetails.Where(od => od.OrderHeader.BatchId == batchId));

    public virtual void UnallocateOrder(int orderHeaderId) => Unallocate(_db.OrderDetails.Where(od => od.OrderHeaderId == orderHeaderId));

    public virtual Task UnallocateOrderAsync(int orderHeaderId) => UnallocateAsync(_db.OrderDetails.Where(od => od.OrderHeaderId == orderHeaderId));

    /// <summary>
    /// ids.Contains is translated into an IN list in the SQL.
    /// </summary>
    public void UnallocateDetailLines(IEnumerable<int> ids) => Unallocate(_db.OrderDetails.Where(od => ids.Contains(od.Id)));

    public Task UnallocateDetailLinesAsync(IEnumerable<int> ids) => UnallocateAsync(_db.OrderDetails.Where(od => ids.Contains(od.Id)));

    /// <summary>
    /// Partial: only the lines that were allocated to a location and are not fully picked.
    /// </summary>
    public void UnallocatePartial(IEnumerable<int> ids) =>
        Unallocate(_db.OrderDetails.Where(od => ids.Contains(od.Id) && od.PickLocationId != null));

    public Task UnallocatePartialAsync(IEnumerable<int> ids) =>
        UnallocateAsync(_db.OrderDetails.Where(od => ids.Contains(od.Id) && od.PickLocationId != null));

    /// <summary>
    /// The filter every unallocation goes through: a line that is being picked or already has picks
    /// keeps its pick location.
    /// </summary>
    private static IQueryable<OrderDetail> Unpicked(IQueryable<OrderDetail> lines) =>
        lines.Where(od => !od.PickActive && !od.OrderDetailPicks.Any());

    /// <summary>
    /// ExecuteUpdate sends one UPDATE to the database at once, without SaveChanges. Entities
    /// already tracked by _db are not refreshed and still show the old values.
    /// </summary>
    private void Unallocate(IQueryable<OrderDetail> lines) =>
        Unpicked(lines).ExecuteUpdate(x => x
            .SetProperty(od => od.PickLocationId, (int?)null)
            .SetProperty(od => od.NeedsAllocation, true));

    private async Task UnallocateAsync(IQueryable<OrderDetail> lines) =>
        await Unpicked(lines).ExecuteUpdateAsync(x => x
            .SetProperty(od => od.PickLocationId, (int?)null)
            .SetProperty(od => od.NeedsAllocation, true)).ConfigureAwait(false);

    /// <summary>
    /// Stock of the item per location (all locations, or only locIds) less what open, unpicked lines
    /// already allocated there take; the unknown location is left out. Read live, so a line saved
    /// with its pick location counts at once.
    /// </summary>
    protected Task<List<AvailableInventory>> GetAvailableInventoriesAsync(int itemMasterId, List<int>? locIds) =>
        AvailableAsync([itemMasterId], locIds, null);

    /// <summary>
    /// The same for the items of <paramref name="item"/>, in every location or, with an area, in the
    /// locations of that area.
    /// </summary>
    protected List<AvailableInventory> GetAllAvailableInventories(ItemMasterCacheItem item, int? areaId = null) =>
        AvailableAsync(item.ItemMasterIds, null, areaId).GetAwaiter().GetResult();

    protected Task<List<AvailableInventory>> GetAllAvailableInventoriesAsync(ItemMasterCacheItem item, int? areaId = null) =>
        AvailableAsync(item.ItemMasterIds, null, areaId);

    /// <summary>
    /// Example: item 7 has inventory rows of 10 and 5 at location 3, and one open, unpicked line of
    /// 4 is allocated there, so Quantity is 11. If the lines take more than the stock, the quantity
    /// is negative. A location with allocated lines but no stock row gives no entry.
    /// </summary>
    private async Task<List<AvailableInventory>> AvailableAsync(IReadOnlyList<int> itemIds, List<int>? locIds, int? areaId)
    {
        // Inventory in the unknown location is never offered for allocation.
        int unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
        // Location is included so Available can read AllocationSequence and PickLast. A null
        // locIds or areaId means no filter, while an empty locIds matches nothing.
        var stock = await _db.Inventories
            .AsNoTracking()
            .Include(i => i.Location)
            .Where(i => itemIds.Contains(i.ItemMasterId) && i.LocationId != null && i.LocationId != unknownId
                && (locIds == null || locIds.Contains(i.LocationId.Value))
                && (areaId == null || i.Location!.AreaId == areaId))
            .ToListAsync()
            .ConfigureAwait(false);
        // Only lines with Status 0, a pick location and no picks count as taken; once a line has a
        // pick it stops reducing availability.
        var taken = await _db.OrderDetails
            .Where(od => itemIds.Contains(od.ItemMasterId) && od.PickLocationId != null && od.Status == 0 && !od.OrderDetailPicks.Any())
            .GroupBy(od => new { od.ItemMasterId, LocationId = od.PickLocationId!.Value })
            .Select(g => new { g.Key.ItemMasterId, g.Key.LocationId, Quantity = g.Sum(od => od.Quantity) })
            .ToListAsync()
            .ConfigureAwait(false);
        // One result per item and location pair; the rows of a pair are summed.
        return stock.GroupBy(i => (i.ItemMasterId, LocationId: i.LocationId!.Value))
            .Select(g => Available(g.Key.ItemMasterId, g.Key.LocationId, g.ToList(),
                taken.Where(t => t.ItemMasterId == g.Key.ItemMasterId && t.LocationId == g.Key.LocationId).Sum(t => t.Quantity)))
            .ToList();
    }

    /// <summary>
    /// stock comes from a group, so it is never empty, and all its rows share one location. The
    /// first row's Location therefore stands for the group, and CreateDateTime is the oldest row's.
    /// </summary>
    private static AvailableInventory Available(int itemMasterId, int locationId, List<Inventory> stock, int taken) => new()
    {
        ItemMasterId = itemMasterId,
        LocationId = locationId,
        Location = stock[0].Location!,
        Quantity = stock.Sum(i => i.Quantity) - taken,
        AllocationSequence = stock[0].Location!.AllocationSequence,
        PickLast = stock[0].Location!.PickLast,
        CreateDateTime = stock.Min(i => i.CreateDateTime),
    };
}
