/*
 * Declares a legacy allocation API marked [Obsolete] with no message. Most operations come as a
 * synchronous and Task-returning pair. They target a batch, an order header or a set of detail
 * line ids.
 */
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Deprecated legacy allocation service. Do not call from new code.
/// </summary>
[Obsolete]
public interface ILegacyAllocationService
{
    /// <summary>
    /// Returns an IOrderedQueryable, so callers can chain further ThenBy calls before the query
    /// runs.
    /// </summary>
    public IOrderedQueryable<OrderDetail> ApplyOrderLineOrdering(IQueryable<OrderDetail> query);
    public IEnumerable<int> AllocateBatch(int batchId);
    public Task<IEnumerable<int>> AllocateBatchAsync(int batchId);
    /// <summary>
    /// The cell and full-order-zone variants exist only as async methods and take a cell or zone id
    /// beside the batch id.
    /// </summary>
    public Task<IEnumerable<int>> AllocateCellBatchAsync(int batchId, int cellId);
    public Task<IEnumerable<int>> AllocateFullOrderZoneBatchAsync(int batchId, int zoneId);
    public IEnumerable<int> AllocateOrder(int orderHeaderId);
    public Task<IEnumerable<int>> AllocateOrderAsync(int orderHeaderId);
    public IEnumerable<int> AllocateOrderLines(IEnumerable<int> lineIds);
    public Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds);
    /// <summary>
    /// This overload also takes a locIds list next to the line ids.
    /// </summary>
    public Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds);
    public IEnumerable<int> ReallocateBatch(int batchId);
    public Task<IEnumerable<int>> ReallocateBatchAsync(int batchId);
    public IEnumerable<int> ReallocateOrder(int orderHeaderId);
    public Task<IEnumerable<int>> ReallocateOrderAsync(int orderHeaderId);
    public IEnumerable<int> ReallocateDetailLines(IEnumerable<int> lineIds);
    public Task<IEnumerable<int>> ReallocateDetailLinesAsync(IEnumerable<int> lineIds);
    /// <summary>
    /// Unallocate members return nothing, while allocate and reallocate members return a sequence
    /// of ints.
    /// </summary>
    public void UnallocateBatch(int batchId);
    public Task UnallocateBatchAsync(int batchId);
    public void UnallocateOrder(int orderHeaderId);
    public Task UnallocateOrderAsync(int orderHeaderId);
    public void UnallocateDetailLines(IEnumerable<int> ids);
    public Task UnallocateDetailLinesAsync(IEnumerable<int> ids);
    public void UnallocatePartial(IEnumerable<int> ids);
    public Task UnallocatePartialAsync(IEnumerable<int> ids);
}
