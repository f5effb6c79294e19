/*
 * Completes one order and, if it was the last open order in its batch, closes that batch. The
 * order is loaded with its details and rejected while any pick is active. Otherwise it is detached
 * from its batch and cart compartment, saved, passed to ResetPicksAsync, and logged as an
 * OrderComplete history record. Its former batch is then reloaded with its whole order graph and
 * closed once no pick is active and every remaining order is Complete; the batch close is logged
 * and a BatchComplete summary goes to the caller's callback. Every path except the active-pick
 * check returns true, including a missing order.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using OrderComplete = CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy.OrderComplete;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyOrderHeaderService : ILegacyOrderHeaderService
{
	public async Task<bool> CompleteOrderAsync(int id, Action<IEnumerable<int>> orderLockAction, Action<BatchComplete> completeBatchAction)
	{
		var order = await _db.OrderHeaders
			.Include(oh => oh.OrderDetails)
			.Include(oh => oh.Batch)
			.FirstOrDefaultAsync(oh => oh.Id == id)
			.ConfigureAwait(false);

		// the order header should exist at this point but somehow, inplicitly,
		// this may not be able to happen. forcing it with a null check.
		if (order != null)
		{
			// Nothing has been changed or saved yet, so returning false here leaves the order
			// exactly as it was loaded.
			if (order.OrderDetails.Any(o => o.PickActive))
			{
				return false;
			}

			//clear the cart
			string? batch = null;
			if (order.BatchId != null)
			{
				batch = order.Batch.Name;
			}

			// The batch id is kept before it is cleared because the batch must be reloaded by id
			// after the order has been detached.
			var orderBatchId = order.BatchId;
			order.BatchId = null;
			order.CartCompartmentId = null;
			if (order.ChaosVerify)
			{
				order.ChaosVerify = false;
			}

			// Only Available orders are unlocked. The lock callback gets just this order's id and
			// runs before the change is saved.
			if (order.OrderStatus == LegacyOrderStatus.Available)
			{
				order.OrderLock = false;
				orderLockAction(new List<int> { order.Id });
			}
			// This save commits the detachment before ResetPicksAsync runs and before the batch
			// query, so the reloaded batch no longer lists this order.
			await _db.SaveChangesAsync().ConfigureAwait(false);

			await ResetPicksAsync(id, orderLockAction).ConfigureAwait(false);
			_db.HistoryLogs.Add(new HistoryLog
			{
				OrderNumber = order.OrderNumber,
				DateTime1 = DateTime.UtcNow,
				RecordDateTime = DateTime.UtcNow,
				Type = HistoryLogRecordType.OrderComplete,
				Batch = batch,
				Attributes = order.ExternalId
			});
			await _db.SaveChangesAsync().ConfigureAwait(false);

			if (orderBatchId != null)
			{
				var cbatch = await _db.Batches
					.AsSplitQuery()
					.Include(b => b.Zone)
					.Include(b => b.Cart)
					.Include(b => b.OrderHeaders)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.Zone)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.CartCompartment)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.CartType)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.Client)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailLotSerials)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailPicks).ThenInclude(odp => odp.User!)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.ItemMaster)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.PickLocation!)
					.Include(b => b.OrderHeaders).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.CurrentCart!)
					.FirstOrDefaultAsync(b => b.Id == orderBatchId);

				// The order is completed and saved by now, so a batch that is gone or stays open
				// still reports success.
				if (cbatch == null)
				{
					return true;
				}

				// For example, if a remaining order still has one detail with PickActive set, the
				// batch stays open and the completed order still reports success.
				if (cbatch.OrderHeaders.Any(h => h.OrderDetails.Any(d => d.PickActive)))
				{
					return true;
				}

				// Every order in the batch must be Complete, and this order has just been
				// detached from the batch, so the batch closes only once all remaining orders are
				// done.
				if (cbatch.OrderHeaders.Any(o => o.OrderStatus != LegacyOrderStatus.Complete))
				{
					return true;
				}

				// A batch with no orders left is still marked Closed and saved below, but it gets
				// no history record and no callback.
				var hasOrders = cbatch.OrderHeaders.Any();
				cbatch.Status = BatchStatus.Closed;

				if (hasOrders)
				{
					Cart? cart = null;
					// The cart label is taken from the first detail of the first order; it is
					// empty when there is no such detail or cart.
					if (cbatch.OrderHeaders.Any() && cbatch.OrderHeaders.First().OrderDetails.Any())
					{
						cart = cbatch.OrderHeaders.First()?.OrderDetails?.First()?.CurrentCart;
					}

					_db.HistoryLogs.Add(new HistoryLog
					{
						Batch = cbatch.Name,
						DateTime1 = DateTime.UtcNow,
						RecordDateTime = DateTime.UtcNow,
						Type = HistoryLogRecordType.BatchComplete,
						Device = string.Empty,
						User = string.Empty,
						CartLabel = cart?.Label ?? string.Empty
					});

					await _db.SaveChangesAsync().ConfigureAwait(false);
					// The summary is built only after the history record is saved, so the callback
					// runs after that record is written.
					var orders = cbatch.OrderHeaders.Select(ToOrderComplete).ToList();
					var batchComplete = new BatchComplete
					{
						BatchNumber = cbatch.Name,
						BatchType = cbatch.BatchType,
						CreateDateTime = cbatch.CreateDateTime,
						CompletedDateTime = DateTime.UtcNow,
						Notes = cbatch.Notes,
						Zone = cbatch.Zone?.Name ?? string.Empty,
						Orders = orders
					};
					completeBatchAction(batchComplete);
				}

				// This save persists the Closed status whether or not the batch had any orders.
				await _db.SaveChangesAsync().ConfigureAwait(false);
			}
		}

		// return true to caller that order was complete succesfully.
		return true;
	}
}
