/*
 * Detaches one order from its batch, then optionally closes that batch once every remaining order
 * is complete. AdvanceOrderAsync loads the order, clears its batch, cart and verify fields,
 * unlocks it through the caller's lock callback if it is still Available, saves, calls
 * ResetPicksAsync and writes a RemoveFromBatch history entry. When raiseBatchComplete is set, the
 * batch is reloaded with its full order graph. If no pick is active and every order is Complete,
 * the batch is closed, a BatchComplete entry is logged and completeBatchAction receives the
 * summary. False means the order or batch was left untouched because work is still pending.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using OrderComplete = CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy.OrderComplete;

#nullable disable
namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyOrderHeaderService : ILegacyOrderHeaderService
{
    public async Task<bool> AdvanceOrderAsync(
      int id,
      bool raiseBatchComplete,
      string user,
      Action<IEnumerable<int>> orderLockAction,
      Action<BatchComplete> completeBatchAction)
    {
        // Details are loaded for the active-pick check and Batch for its name; an unknown id falls
        // through to the final return true with nothing changed.
        OrderHeader orderHeader = await _db.OrderHeaders.Include(oh => oh.OrderDetails).Include(oh => oh.Batch).FirstOrDefaultAsync(oh => oh.Id == id).ConfigureAwait(false);
        if (orderHeader != null)
        {
            // Any detail still being picked blocks the move before any field is modified, so the
            // caller can retry later.
            if (orderHeader.OrderDetails.Any<OrderDetail>((Func<OrderDetail, bool>) (o => o.PickActive)))
                return false;
            // The name is read before BatchId is cleared, because the history entry below still
            // needs it.
            string batchName = (string) null;
            if (orderHeader.BatchId.HasValue)
                batchName = orderHeader.Batch.Name;
            // The old batch id is kept for the batch-completion checks after the order has been
            // detached.
            int? batchId = orderHeader.BatchId;
            orderHeader.BatchId = new int?();
            orderHeader.CartCompartmentId = new int?();
            orderHeader.CartTypeId = new int?();
            if (orderHeader.ChaosVerify)
                orderHeader.ChaosVerify = false;
            // Only orders still Available are unlocked, and the lock callback receives a one-element
            // list with this order's id.
            if (orderHeader.OrderStatus == LegacyOrderStatus.Available)
            {
                orderHeader.OrderLock = false;
                orderLockAction((IEnumerable<int>) new List<int>()
                {
                    orderHeader.Id
                });
            }
            // Saving here persists the detachment before ResetPicksAsync runs on the same id.
            await _db.SaveChangesAsync().ConfigureAwait(false);
            await this.ResetPicksAsync(id, user, orderLockAction).ConfigureAwait(false);
            _db.HistoryLogs.Add(new HistoryLog()
            {
                OrderNumber = orderHeader.OrderNumber,
                DateTime1 = new DateTime?(DateTime.UtcNow),
                RecordDateTime = DateTime.UtcNow,
                Type = HistoryLogRecordType.RemoveFromBatch,
                User = user,
                Batch = batchName,
                Attributes = orderHeader.ExternalId
            });
            await _db.SaveChangesAsync().ConfigureAwait(false);
            // Callers that don't want completion handling get true once the order is detached and
            // logged.
            if (!raiseBatchComplete)
                return true;
            if (batchId.HasValue)
            {
                // This query runs after the save, so it filters on the stored BatchId; an active
                // pick on any order still in the batch keeps the batch open.
                Batch batch = await _db.Batches.Include(b => b.OrderHeaders).Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).FirstOrDefaultAsync(b => b.Id == batchId);
                if (batch == null || batch.OrderHeaders.Any<OrderHeader>((Func<OrderHeader, bool>) (h => h.OrderDetails.Any<OrderDetail>((Func<OrderDetail, bool>) (d => d.PickActive)))))
                    return false;
            }
            IQueryable<Batch> query = _db.Batches
                .Include(b => b.Zone)
                .Include(b => b.OrderHeaders)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.Zone)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.CartCompartment)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.CartType)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.Client)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailLotSerials)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailPicks).ThenInclude(odp => odp.User)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.ItemMaster)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.PickLocation)
                .Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.CurrentCart)
                .AsSplitQuery();
            Expression<Func<Batch, bool>> predicate = b => b.Id == batchId;
            Batch cb = await query.FirstOrDefaultAsync(predicate);
            // One order not yet Complete keeps the batch open. A batch with no orders passes this
            // check.
            if (cb == null || cb.OrderHeaders.Any<OrderHeader>((Func<OrderHeader, bool>) (o => o.OrderStatus != LegacyOrderStatus.Complete)))
                return false;
            Cart cart = (Cart) null;
            // The cart comes from the first order's first detail and is used only for the log
            // label; a batch without orders or details logs an empty label.
            if (cb.OrderHeaders.Any<OrderHeader>() && cb.OrderHeaders.First<OrderHeader>().OrderDetails.Any<OrderDetail>())
                cart = cb.OrderHeaders.First<OrderHeader>()?.OrderDetails?.First<OrderDetail>()?.CurrentCart;
            // The batch is closed even when it has no orders; in that case only the final save
            // persists it, with no log or callback.
            cb.Status = BatchStatus.Closed;
            if (cb.OrderHeaders.Any<OrderHeader>())
            {
                _db.HistoryLogs.Add(new HistoryLog()
                {
                    Batch = cb.Name,
                    DateTime1 = new DateTime?(DateTime.UtcNow),
                    RecordDateTime = DateTime.UtcNow,
                    Type = HistoryLogRecordType.BatchComplete,
                    Device = string.Empty,
                    User = string.Empty,
                    CartLabel = cart?.Label ?? string.Empty
                });
                // The closed status and the log entry are saved before the callback runs.
                await _db.SaveChangesAsync().ConfigureAwait(false);
                // Build the summary from the entities loaded above.
                List<OrderComplete> list = cb.OrderHeaders.Select(ToOrderComplete).ToList();
                completeBatchAction(new BatchComplete()
                {
                    BatchNumber = cb.Name,
                    BatchType = cb.BatchType,
                    CreateDateTime = cb.CreateDateTime,
                    CompletedDateTime = DateTime.UtcNow,
                    Notes = cb.Notes,
                    Zone = cb.Zone?.Name ?? string.Empty,
                    Orders = list
                });
            }
            // For batches with orders this save has nothing new to write; it matters for the
            // empty-batch case.
            await _db.SaveChangesAsync().ConfigureAwait(false);
            return true;
        }
        return true;
    }
}
