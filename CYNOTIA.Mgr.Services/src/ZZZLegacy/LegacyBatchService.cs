using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Standard (cart) batches of legacy orders, named like LegacyNewBatchService's: "BATCH{id:000}".
/// </summary>
[Obsolete("This is used for WMS Fusion and some controller actions only.")]
public class LegacyBatchService(ManagerContext db, ILegacyAllocationService allocationService) : ILegacyBatchService
{
    private const string _batchName = "BATCH{0:000}";

    public async Task<Batch> CreateNewBatchAsync(bool isInProcess = false)
    {
        var batch = new Batch
        {
            Name = "TEMPBATCH",
            Sequence = 10,
            Status = isInProcess ? BatchStatus.InProcess : BatchStatus.Available,
            BatchType = BatchType.Standard,
            CreateDateTime = DateTime.UtcNow,
            Notes = string.Empty,
        };

        db.Batches.Add(batch);
        await db.SaveChangesAsync().ConfigureAwait(false);

        // The name needs the database id, so the batch is saved twice.
        batch.Name = string.Format(_batchName, batch.Id);
        await db.SaveChangesAsync().ConfigureAwait(false);

        return batch;
    }

    /// <summary>
    /// Puts the orders that are on no batch into a new in-process batch for the device, allocates
    /// the batch and hands the locked order ids to orderLockAction. Returns the batch id, or 0 when
    /// none of the orders could be batched.
    /// </summary>
    public async Task<int> AssignToBatchAsync(IList<int> orderHeaderIds, int? deviceId, Action<IEnumerable<int>> orderLockAction, bool packOne = false)
    {
        bool anyFree = await db.OrderHeaders.AnyAsync(o => orderHeaderIds.Contains(o.Id) && o.BatchId == null).ConfigureAwait(false);
        if (!anyFree)
        {
            return 0;
        }

        Batch batch = await CreateNewBatchAsync(isInProcess: true).ConfigureAwait(false);
        batch.DeviceId = deviceId;
        batch.BatchType = packOne ? BatchType.PackOne : BatchType.Standard;

        await AddOrdersToBatchAsync(orderHeaderIds, batch.Id, packOne).ConfigureAwait(false);
        await allocationService.AllocateBatchAsync(batch.Id).ConfigureAwait(false);

        orderLockAction(await db.OrderHeaders.Where(o => o.BatchId == batch.Id).Select(o => o.Id).ToListAsync().ConfigureAwait(false));
        return batch.Id;
    }

    /// <summary>
    /// Orders already on a batch are skipped; false when the batch does not exist.
    /// </summary>
    public async Task<bool> AddOrdersToBatchAsync(IEnumerable<int> orderHeaderIds, int batchId, bool isPackOne)
    {
        Batch? batch = await db.Batches.FirstOrDefaultAsync(b => b.Id == batchId).ConfigureAwait(false);
        if (batch == null)
        {
            return false;
        }

        List<OrderHeader> orders = await db.OrderHeaders
            .Where(o => orderHeaderIds.Contains(o.Id) && o.BatchId == null)
            .ToListAsync()
            .ConfigureAwait(false);

        foreach (OrderHeader order in orders)
        {
            order.BatchId = batch.Id;
            order.OrderLock = true;
            order.ChaosVerify = isPackOne;
            order.CanConvertToEaches = false;
        }

        if (orders.Count > 0 && batch.ZoneId == null && batch.AreaId == null)
        {
            batch.ZoneId = orders[0].ZoneId;
            batch.AreaId = orders[0].AreaId;
        }

        await db.SaveChangesAsync().ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Reads the legacy batch build SQL view (SQL Server only).
    /// </summary>
    public async Task<IReadOnlyList<LegacyBatchBuildView>> GetBatchBuildRowsAsync(CancellationToken ct) =>
        await db.BatchBuildViewItems.AsNoTracking().ToListAsync(ct).ConfigureAwait(false);
}
