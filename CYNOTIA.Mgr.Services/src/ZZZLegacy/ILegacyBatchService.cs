using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Legacy batching contract. Batch and order header ids are ints, unlike the Guid ids used in the
/// newer services.
/// </summary>
[Obsolete("This is used for WMS Fusion and some controller actions only.")]
public interface ILegacyBatchService
{
    /// <summary>
    /// Creates a new batch.
    /// </summary>
    public Task<Batch> CreateNewBatchAsync(bool isInProcess = false);

    /// <summary>
    /// Assigns order headers to batches.
    /// </summary>
    public Task<int> AssignToBatchAsync(IList<int> orderHeaderIds, int? deviceId, Action<IEnumerable<int>> orderLockAction, bool packOne = false);

    /// <summary>
    /// Adds multiple orders to a batch.
    /// </summary>
    public Task<bool> AddOrdersToBatchAsync(IEnumerable<int> orderHeaderIds, int batchId, bool isPackOne);

    /// <summary>
    /// Asynchronously retrieves batch data from a SQL view.
    /// </summary>
    public Task<IReadOnlyList<LegacyBatchBuildView>> GetBatchBuildRowsAsync(
    CancellationToken ct);
}
