/*
 * Takes one order out of its batch: clears its batch, cart compartment and chaos-verify flag,
 * unlocks it if it is still available, resets its picks, releases any cell allocation and logs the
 * removal. It then reloads the former batch with its orders and their details. If every order left
 * in that batch is complete, the batch is closed, and when it still holds orders a completion log
 * is written and a BatchComplete summary goes to completeBatchAction. orderLockAction receives ids
 * of orders whose lock is released. Changes are saved in several separate steps.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyOrderHeaderService : ILegacyOrderHeaderService
{
    public async Task<ILegacyServiceResponse> RemoveOrderFromChaosAsync(int id, Action<IEnumerable<int>> orderLockAction, Action<BatchComplete> completeBatchAction)
    {
        var order = await _db.OrderHeaders.Include(oh => oh.Batch).FirstOrDefaultAsync(o => o.Id == id).ConfigureAwait(false);
        if (order is null)
            return LegacyServiceResponse.Error("Could not find order.");

        // The batch id and name are captured before BatchId is cleared, because both are needed
        // later for the history log and for reloading the batch.
        var batchId = order.BatchId;
        var batchName = $"{order?.Batch?.Name}" ?? string.Empty;

        order!.BatchId = null;
        order.CartCompartmentId = null;
        order.ChaosVerify = false;
        // Only an available order is unlocked and reported to the caller, and other statuses keep
        // their lock flag.
        if (order.OrderStatus == LegacyOrderStatus.Available)
        {
            order.OrderLock = false;
            orderLockAction([order.Id]);
        }

        // The detached and unlocked state is saved before picks are reset, and the result of
        // ResetPicksAsync is ignored.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        _ = await ResetPicksAsync(id, orderLockAction).ConfigureAwait(false);

        if (order.CellGroupId is not null)
        {
            // The allocation is released first, and then CellGroupId is cleared and saved.
            await _allocationService.UnallocateOrderAsync(order.Id);
            order.CellGroupId = null;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        var hl = new HistoryLog
        {
            OrderNumber = order.OrderNumber,
            DateTime1 = System.DateTime.UtcNow,
            RecordDateTime = System.DateTime.UtcNow,
            Type = HistoryLogRecordType.RemoveFromBatch,
            Batch = batchName,
            Attributes = order.ExternalId
        };
        _db.HistoryLogs.Add(hl);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // An order that had no batch skips the batch-closing check.
        if (batchId is not null)
        {
            // Orders, details, picks, items and locations are all loaded so the completion summary
            // can be built from this one object. FirstAsync throws if the batch no longer exists.
            var closingBatch = await _db.Batches
                .Include(b => b.Zone)
                .Include(b => b.Cart)
                .Include(b => b.OrderHeaders)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.CurrentCart)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.OrderDetailLotSerials)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.OrderDetailPicks)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.OrderDetailPicks)
                .ThenInclude(odp => odp.User)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.ItemMaster)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.PickLocation)
                .AsSplitQuery()
                .FirstAsync(b => b.Id == batchId);

            // All is true for an empty collection. Since the removed order was already saved
            // without this batch, a batch whose only order was removed is closed too.
            if (closingBatch.OrderHeaders.All(o => o.OrderStatus == LegacyOrderStatus.Complete))
            {
                closingBatch.Status = BatchStatus.Closed;
                await _db.SaveChangesAsync().ConfigureAwait(false);
                // A closed batch with no orders gets no completion log and no callback.
                if (closingBatch.OrderHeaders.Any())
                {
                    _db.HistoryLogs.Add(new HistoryLog
                    {
                        Batch = closingBatch.Name,
                        DateTime1 = System.DateTime.UtcNow,
                        RecordDateTime = System.DateTime.UtcNow,
                        Type = HistoryLogRecordType.BatchComplete,
                        Device = "",
                        User = ""
                    });
                    await _db.SaveChangesAsync().ConfigureAwait(false);

                    var orderAccess = closingBatch.OrderHeaders.Select(ToOrderComplete).ToList();

                    var bc = new BatchComplete
                    {
                        BatchNumber = closingBatch.Name,
                        BatchType = closingBatch.BatchType,
                        CreateDateTime = closingBatch.CreateDateTime,
                        CompletedDateTime = System.DateTime.UtcNow,
                        Notes = closingBatch.Notes,
                        Zone = closingBatch?.Zone?.Name ?? string.Empty,
                        Orders = orderAccess
                    };

                    // The caller gets the summary only after the batch status and log are saved.
                    completeBatchAction(bc);
                }

                return LegacyServiceResponse.Success("Order removed and batch closed.");
            }
        }

        return LegacyServiceResponse.Success("Order removed.");
    }
}
