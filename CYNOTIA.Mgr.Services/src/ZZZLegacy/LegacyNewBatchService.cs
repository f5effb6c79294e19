/*
 * Builds and maintains pick batches of legacy orders (OrderHeader rows). CreateEmptyBatchAsync
 * inserts a batch under a placeholder name and renames it from its generated id. The cell-pick and
 * pack-one builders filter candidate orders, call it, attach and lock the orders, save, and then
 * pass the locked ids to the caller's OrderLockAction. CheckBatchCompleteAsync closes a batch once
 * every order line has a pick, logs it and runs a callback. GetOpenBatchCompartmentsAsync and
 * AddFulfillmentsToBatch support combining batches by finding batches with free compartments and
 * placing more orders into them. All methods share one ManagerContext, so tracked changes are
 * written by whichever SaveChangesAsync runs next.
 */
using ErrorOr;

using LinqKit;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete]
public class LegacyNewBatchService : ILegacyNewBatchService
{
    /// <summary>
    /// {0:000} pads the id to at least three digits: id 7 gives "BATCH007", and id 1234 gives
    /// "BATCH1234".
    /// </summary>
    private const string _batchName = "BATCH{0:000}";
    private const string _packOneName = "PACKONE{0:000}";
    private const string _cellPickName = "CELLPICK{0:000}";

    private const int _chunkSize = 2000;

    /// <summary>
    /// Every method reads and writes through this one context, so entities loaded in one step stay
    /// tracked and are saved by a later SaveChangesAsync on the same instance.
    /// </summary>
    private readonly ManagerContext _db;

    private readonly ILegacyAllocationService _allocationService;

    public LegacyNewBatchService(ManagerContext db, ILegacyAllocationService allocService)
    {
        _db = db;
        _allocationService = allocService;
    }

    public async Task<ErrorOr<int>> CreateEmptyBatchAsync(BatchType type)
    {
        int sequence = 10;

        Batch batch = new Batch()
        {
            Name = "TEMPBATCH",
            Sequence = sequence,
            Status = BatchStatus.Available,
            CreateDateTime = DateTime.UtcNow,
            Notes = string.Empty,
            BatchType = type
        };

        _ = _db.Batches.Add(batch);
        // The first save makes the database assign batch.Id, which the name below is built from.
        _ = await _db.SaveChangesAsync()
            .ConfigureAwait(false);

        // A type outside these three cases keeps the name "TEMPBATCH"; no path here returns an
        // error.
        switch (type)
        {
            case BatchType.Standard:
                batch.Name = string.Format(_batchName, batch.Id);
                break;
            case BatchType.PackOne:
                batch.Name = string.Format(_packOneName, batch.Id);
                break;
            case BatchType.CellPick:
                batch.Name = string.Format(_cellPickName, batch.Id);
                break;
        }

        _ = await _db.SaveChangesAsync()
           .ConfigureAwait(false);

        return batch.Id;
    }

    public async Task<ErrorOr<int>> CreateCellPickBatchAsync(LegacyCreateCellPickBatchData data)
    {
        CellPickGroup? cellGroup = await _db.CellPickGroups
            .AsNoTracking()
            .FirstOrDefaultAsync(g => g.Id == data.CellGroupId)
            .ConfigureAwait(false);

        if (cellGroup == null)
        {
            return Error.NotFound("General.NotFound", "Could not find cell group.");
        }

        // Keeps only requested orders that are neither Complete nor Error, have no cart type, have
        // no cell group or this one, and are on no batch; requested ids that fail any test are
        // dropped silently.
        List<OrderHeader> orders = await _db.OrderHeaders
            .Include(oh => oh.OrderDetails)
            .Where(o => data.OrderIds.Contains(o.Id)
                && o.OrderStatus != LegacyOrderStatus.Complete
                && o.OrderStatus != LegacyOrderStatus.Error
                && o.CartTypeId == null
                && (o.CellGroupId == null || o.CellGroupId == cellGroup.Id)
                && o.BatchId == null
                && o.Batch == null)
            .ToListAsync()
            .ConfigureAwait(false);

        // Checked before any batch exists, so an empty selection creates nothing.
        if (!orders.Any())
        {
            return Error.NotFound("General.NotFound", "Could not find orders.");
        }

        ErrorOr<int> createEmptyBatchResponse = await CreateEmptyBatchAsync(BatchType.CellPick)
            .ConfigureAwait(false);

        if (createEmptyBatchResponse.IsError)
        {
            return createEmptyBatchResponse;
        }

        // The helper returns only the id, so the batch entity is fetched again to be updated.
        Batch? batch = await _db.Batches
            .FirstOrDefaultAsync(b => b.Id == createEmptyBatchResponse.Value)
            .ConfigureAwait(false);

        if (batch == null)
        {
            return Error.NotFound("General.NotFound", "Batch created but could not be retrieved. Delete the batch and try again.");
        }

        // Filled in the same order as orders, so the callback receives exactly the orders that
        // were put on this batch.
        int[] lockedIds = new int[orders.Count];

        for (int i = 0; i < orders.Count; i++)
        {
            orders[i].CellGroupId = cellGroup.Id;
            orders[i].ChaosVerify = false;
            orders[i].BatchId = batch.Id;
            orders[i].OrderLock = true;
            orders[i].CanConvertToEaches = false;

            lockedIds[i] = orders[i].Id;
        }

        batch.CellGroupId = cellGroup.Id;
        // Zone and area come from the first order only; status is Hold if any order is on Hold, so
        // three orders with one on Hold give a Hold batch.
        batch.ZoneId = orders.First().ZoneId;
        batch.AreaId = orders.First().AreaId;
        batch.Status = orders.Any(o => o.OrderStatus == LegacyOrderStatus.Hold)
            ? BatchStatus.Hold
            : BatchStatus.Available;
        batch.CreateDateTime = DateTime.UtcNow;

        _ = await _db.SaveChangesAsync()
            .ConfigureAwait(false);

        // Runs after the save, once the orders are linked to the batch.
        await _allocationService.UnallocateBatchAsync(batch.Id)
            .ConfigureAwait(false);

        // The lock callback runs only after the data is saved.
        data.OrderLockAction(lockedIds);

        return batch.Id;
    }

    public async Task<ErrorOr<int>> CreatePackOneBatchAsync(LegacyCreatePackOneBatchData data)
    {
        CartType? cartType = await _db.CartTypes
            .AsNoTracking()
            .Include(ct => ct.CartCompartments)
            .FirstOrDefaultAsync(g => g.Id == data.CartTypeId)
            .ConfigureAwait(false);

        if (cartType == null)
        {
            return Error.NotFound("General.NotFound", "Could not find cart type.");
        }

        List<OrderHeader> orders = await _db.OrderHeaders
            .Include(oh => oh.OrderDetails)
            .Where(o => data.OrderIds.Contains(o.Id)
                && o.OrderStatus != LegacyOrderStatus.Complete
                && o.OrderStatus != LegacyOrderStatus.Error
                && (o.CartTypeId == null || o.CartTypeId == cartType.Id)
                && o.CellGroupId == null
                && o.BatchId == null
                && o.Batch == null)
            .ToListAsync()
            .ConfigureAwait(false);

        // Restores the caller's order of ids: OrderIds [30, 10, 20] sorts the orders as 30, 10,
        // 20, so order 30 gets the compartment with the lowest Sequence.
        orders = orders.OrderBy(o => data.OrderIds.ToList().IndexOf(o.Id)).ToList();

        if (!orders.Any())
        {
            return Error.NotFound("General.NotFound", "Could not find orders.");
        }

        // Each order needs its own compartment: five orders on a four-compartment cart return
        // Conflict before any batch is created.
        if (orders.Count > cartType.CartCompartments.Count)
        {
            return Error.Conflict("General.Conflict", "Cart type does not have enough compartments for the orders.");
        }

        ErrorOr<int> createEmptyBatchResponse = await CreateEmptyBatchAsync(BatchType.PackOne)
            .ConfigureAwait(false);

        if (createEmptyBatchResponse.IsError)
        {
            return createEmptyBatchResponse;
        }

        Batch? batch = await _db.Batches
            .FirstOrDefaultAsync(b => b.Id == createEmptyBatchResponse.Value)
            .ConfigureAwait(false);

        if (batch == null)
        {
            return Error.NotFound("General.NotFound", "Batch created but could not be retrieved. Delete the batch and try again.");
        }

        // i advances with o, so the order at position k gets the k-th compartment by Sequence; the
        // count check above keeps ElementAt in range.
        int i = 0;
        List<CartCompartment> cartCompartmentsOrdered = cartType.CartCompartments
            .OrderBy(c => c.Sequence)
            .ToList();

        int[] lockedIds = new int[orders.Count];

        for (int o = 0; o < orders.Count; o++)
        {
            orders[o].CartTypeId = cartType.Id;
            orders[o].CartCompartmentId = cartCompartmentsOrdered.ElementAt(i).Id;
            // Every pack-one order is flagged for ChaosVerify.
            orders[o].ChaosVerify = true;
            orders[o].BatchId = batch.Id;
            orders[o].OrderLock = true;
            orders[o].CanConvertToEaches = false;

            lockedIds[o] = orders[o].Id;

            i++;
        }

        batch.ZoneId = orders.First().ZoneId;
        batch.AreaId = orders.First().AreaId;
        batch.Status = orders.Any(o => o.OrderStatus == LegacyOrderStatus.Hold)
            ? BatchStatus.Hold
            : BatchStatus.Available;
        batch.CreateDateTime = DateTime.UtcNow;

        _ = await _db.SaveChangesAsync()
            .ConfigureAwait(false);

        data.OrderLockAction(lockedIds);

        return batch.Id;
    }

    /// <summary>
    /// Does nothing when the batch id is not found.
    /// </summary>
    public async Task CheckBatchCompleteAsync(LegacyCheckBatchCompleteData data)
    {
        Batch? batch = await _db.Batches
            .Include(b => b.Cart)
            .Include(b => b.OrderHeaders)
            .FirstOrDefaultAsync(b => b.Id == data.BatchId)
            .ConfigureAwait(false);
        if (batch != null)
        {
            IEnumerable<int> orderIds = batch.OrderHeaders.Select(oh => oh.Id);

            // Guards against an empty batch: with no lines, remainingUnpicked is false and the
            // batch would otherwise close.
            bool hasOrderLines = await _db.OrderDetails
                .AnyAsync(od => orderIds.Contains(od.OrderHeaderId))
                .ConfigureAwait(false);

            // A line counts as picked once it has any OrderDetailPicks row; with three lines of
            // which two have picks, this is true and the batch stays open.
            bool remainingUnpicked = await _db.OrderDetails
                .AnyAsync(od => orderIds.Contains(od.OrderHeaderId) && od.OrderDetailPicks.Count == 0)
                .ConfigureAwait(false);

            if (hasOrderLines && !remainingUnpicked)
            {
                batch.Status = BatchStatus.Closed;

                // The status change and the history entry are written in two separate saves.
                _ = await _db.SaveChangesAsync()
                    .ConfigureAwait(false);

                _ = _db.HistoryLogs.Add(new HistoryLog
                {
                    Batch = batch.Name,
                    DateTime1 = DateTime.UtcNow,
                    RecordDateTime = DateTime.UtcNow,
                    Type = HistoryLogRecordType.BatchComplete,
                    Device = data.Device,
                    User = data.User,
                    CartLabel = batch.Cart?.Label ?? string.Empty
                });

                _ = await _db.SaveChangesAsync()
                    .ConfigureAwait(false);

                // The completion callback runs only after both saves succeed.
                data.BatchCompleteAction(batch.Id, data.Device);
            }
        }
    }

    //Batch Combine Logic Starts Here
    private class BatchOrderProjection
    {
        /// <summary>
        /// One row per distinct pair of batch and compartment used by its orders; CartTypeId comes
        /// from the batch's first order.
        /// </summary>
        public int BatchId { get; set; }

        public int CartTypeId { get; set; }

        public int? CartCompartmentId { get; set; }
    }

    private class CompartmentProjection
    {
        /// <summary>
        /// Flat copy of a compartment, loaded once so the matching below runs in memory.
        /// </summary>
        public int Id { get; set; }

        public string CompartmentName { get; set; }

        public int RowIdx { get; set; }

        public int ColIdx { get; set; }

        public int Sequence { get; set; }

        public int CartTypeId { get; set; }

        public string CartTypeName { get; set; } = string.Empty;
    }

    public async Task<IEnumerable<LegacyOpenBatchCompartment>> GetOpenBatchCompartmentsAsync()
    {
        // A batch qualifies when its orders use fewer distinct compartments than its cart type
        // has, and its distinct item count times its order count fits in Cols times Rows: 4 items
        // and 3 orders give 12, which fits a 4 by 4 cart (16). Batches without orders produce no
        // rows. Distinct collapses orders that share a compartment or have none.
        List<BatchOrderProjection> batchOrders =
                (from batch in _db.Batches
                 from order in batch.OrderHeaders.Where(o => o.BatchId == batch.Id)
                 let cartType = batch.OrderHeaders.First().CartType
                 where _db.OrderHeaders
                         .Where(o => o.BatchId == batch.Id && o.CartCompartmentId != null)
                         .Select(o => o.CartCompartmentId.Value + 1)
                         .Distinct()
                         .Count() < cartType.CartCompartments.Count
                 where _db.OrderHeaders
                         .Where(oh => oh.BatchId == batch.Id)
                         .SelectMany(oh => oh.OrderDetails.Select(x => x.ItemMasterId))
                         .Distinct()
                         .Count() * batch.OrderHeaders.Count <=
                       cartType.Cols * cartType.Rows
                 select new BatchOrderProjection
                 {
                     BatchId = batch.Id,
                     CartTypeId = cartType.Id,
                     CartCompartmentId = order.CartCompartmentId
                 }).Distinct().ToList();

        // Loads every compartment of the cart types found above; the in-memory id list is sent to
        // the database as a Contains filter.
        List<CompartmentProjection> compartments =
            (from cc in _db.CartCompartments
             where batchOrders.Select(x => x.CartTypeId).Contains(cc.CartTypeId)
             select new CompartmentProjection
             {
                 Id = cc.Id,
                 CompartmentName = cc.CompartmentName,
                 RowIdx = cc.RowIdx,
                 ColIdx = cc.ColIdx,
                 Sequence = cc.Sequence,
                 CartTypeId = cc.CartTypeId,
                 CartTypeName = cc.CartType.Name
             }).ToList();

        // Mapped lazily over already loaded lists, so enumerating the result runs no further
        // queries.
        return batchOrders.Select(o =>
        {
            // An order with no compartment maps to the cart type's lowest-Sequence compartment; an
            // id not among the loaded compartments maps to a blank projection with Id 0.
            CompartmentProjection compartment = o.CartCompartmentId is null ? compartments
                   .Where(c => c.CartTypeId == o.CartTypeId)
                   .MinBy(c => c.Sequence) : compartments
                   .FirstOrDefault(c => c.CartTypeId == o.CartTypeId && c.Id == o.CartCompartmentId) ?? new CompartmentProjection();

            return new LegacyOpenBatchCompartment()
            {
                Id = compartment.Id,
                CompartmentName = compartment.CompartmentName,
                RowIdx = compartment.RowIdx,
                ColIdx = compartment.ColIdx,
                CartTypeName = compartment.CartTypeName,
                CartTypeId = compartment.CartTypeId,
                BatchId = o.BatchId,
            };
        });
    }

    public async Task<ErrorOr<Success>> AddFulfillmentsToBatch(int batchId, IEnumerable<int> fulfillmentIds)
    {
        Batch? batch = await _db.Batches
            .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.CartType)
                    .ThenInclude(ct => ct.CartCompartments)
            .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.CartCompartment)
            .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.CartType)
            .FirstOrDefaultAsync(b => b.Id == batchId)
            .ConfigureAwait(false);

        if (batch == null)
        {
            return Error.NotFound("General.NotFound", "Could not find batch.");
        }

        // The batch must already hold at least one order; that order's cart type sets the
        // compartments for the whole batch.
        OrderHeader first = batch.OrderHeaders.First();
        int nextSequence = first.CartType.CartCompartments.Count;

        // Loads every order header, keyed by id, with its count of distinct items; a requested id
        // that is not present makes the lookup below throw KeyNotFoundException.
        var sources = await _db.OrderHeaders
            .Select(oh => new
            {
                Fulfillment = oh,
                UniqueItemCount = oh.OrderDetails.Select(x => x.ItemMasterId).Distinct().Count(),
            })
            .ToDictionaryAsync(x => x.Fulfillment.Id, x => x)
            .ConfigureAwait(false);

        // Free compartments are the compartment count minus the orders already on the batch: with
        // 8 compartments and 5 orders, 3 ids are accepted and 4 return Failure. A full batch
        // returns Success without changes.
        if (batch.OrderHeaders.Count < nextSequence)
        {
            int count = nextSequence - batch.OrderHeaders.Count;

            if (fulfillmentIds.Count() <= count)
            {
                // After the used compartments are removed, allCompartments holds the free ones in
                // Sequence order.
                List<CartCompartment> usedCompartments = batch.OrderHeaders.Select(o => o.CartCompartment).Where(c => c != null).OrderBy(c => c.Sequence).ToList();
                List<CartCompartment> allCompartments = first.CartType.CartCompartments.OrderBy(c => c.Sequence).ToList();
                foreach (var cu in usedCompartments)
                {
                    allCompartments.Remove(cu);
                }

                // j advances only for orders that are added, so ids already on a batch are skipped
                // without using a compartment.
                int j = 0;
                foreach (int id in fulfillmentIds)
                {
                    var source = sources[id];
                    if (source.Fulfillment.BatchId is null)
                    {
                        // Returns midway through the loop; orders changed earlier in memory are
                        // not saved by this method.
                        if (batch.AreaId != source.Fulfillment.AreaId)
                        {
                            return Error.Conflict("General.Conflict", $"Fulfillment {source.Fulfillment.OrderNumber} area must match batch {batch.Name} area.");
                        }

                        // ChaosVerify is set only for orders with a single distinct item; other
                        // orders keep their current value.
                        if (source.UniqueItemCount == 1)
                        {
                            source.Fulfillment.ChaosVerify = true;
                        }

                        source.Fulfillment.CartCompartmentId = allCompartments[j].Id;
                        source.Fulfillment.CartTypeId = first.CartTypeId;

                        // Adding to the batch's collection sets the order's BatchId when the
                        // changes are saved.
                        batch.OrderHeaders.Add(source.Fulfillment);
                        j++;
                    }
                }

                // All additions are written in one save.
                _ = await _db.SaveChangesAsync().ConfigureAwait(false);
                return default(Success);
            }

            return Error.Failure("General.Failure", "Could not add fulfillment to batch.");
        }

        return default(Success);
    }
}
