/*
 * Moves a receiving order onto a pick batch for the legacy order-header service. The method loads
 * the receiving order header and finds the parent batch linked through the linked order's id and
 * region. It then obtains a pick batch id and passes these values to AddReceivingOrderToPickBatch.
 * A failed lookup is logged and returns false before the order is attached. On success it returns
 * true, optionally after raising a BatchComplete event through either the caller's callback or a
 * mediator broadcast.
 */
using Microsoft.Extensions.Logging;
using Mediator;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.DataAccess.MainDb.Abstraction;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.ApiClientReq.WO;
using CYNOTIA.Mgr.Services.Abst.ApiClientReq.WO.Message;
using CYNOTIA.Mgr.Services.Abst.ApiClientReq.WO.Qry;
using CYNOTIA.Mgr.Services.Abst.Queue;
using CYNOTIA.Mgr.Services.Abst.SystemTasks.Messages;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Abst.Warehouses;
using CYNOTIA.Mgr.Services.Queue;
using CYNOTIA.Mgr.Services.SystemTasks.Messages;
using CYNOTIA.Mgr.Services.SystemTasks.Tasks.Assign;
using CYNOTIA.Mgr.Services.TransformationServices;
using CYNOTIA.Mgr.Services.WorkWaveRouteRules;
using Batch = CYNOTIA.Mgr.Dom.Entities.Batch;
using OrderHeader = CYNOTIA.Mgr.Dom.Entities.OrderHeader;
using SystemTask = CYNOTIA.Mgr.Dom.Entities.SystemTask;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

#pragma warning disable CS0618 // Type or member is obsolete
[Obsolete("This is used for WMS Fusion, legacy web APIs, and some controller actions only.")]
public partial class LegacyOrderHeaderService : ILegacyOrderHeaderService
{
	public async Task<bool> AssignBatchOrdersPreCloseInProcess(
		int id,
		Action<IEnumerable<int>> orderLockAction,
		string user,
		bool raiseBatchComplete = true,
		Action<BatchComplete>? completeBatchAction = null)
	{
		// -- 1. Determine receiving vs pick facility via batch ---------------

		OrderHeader? receivingOhOrderHeader = await GetOrderHeader(Mediator, id).ConfigureAwait(false);

		// A missing header stops the call here, so the later steps never receive a null receiving
		// order.
		if (receivingOhOrderHeader == null)
		{
			logger.LogError(
				"Order header not found for assign batch orders pre close in process: {OhId}",
				id);

			return false;
		}

		// When the linked order has no warehouse, a fixed default facility code is used. The same
		// value is also written to the BatchComplete event.
		string warehouseAssignedFacility = linkedOrder.Fb_wh ?? "1015";

		// -- 2. Look up the originating batch for cross-region linkage ----
		var parentBatch = await Mediator.Send(new GetBatchForParentLinkageOrderHeader
		{
			OhId = linkedOrder.Oh_id,
			OhXRegion = linkedOrder.Oh_xRegion
		});

		if (parentBatch == null)
		{
			logger.LogError(
				"Batch linkage not found for assign batch orders pre close in process: {LinkedOrderHeaderId}",
				linkedOrder.Oh_id);

			return false;
		}

		// -- 3. Open or create a pick batch --

		int pickBatchId = await PickBatchId().ConfigureAwait(false);

		// Zero or negative ids count as failure, and the linked order is not attached to any
		// batch.
		if (pickBatchId <= 0)
		{
			logger.LogError(
				"Failed to get pick batch ID for assign batch orders pre close in process: {LinkedOrderHeaderId}",
				linkedOrder.Oh_id);

			return false;
		}

		// -- 4. Attach the linked order to the pick batch and close the receiving order --

		await AddReceivingOrderToPickBatch(
			receivingOhOrderHeader,
			linkedOrder,
			warehouseAssignedFacility,
			user,
			orderLockAction,
			pickBatchId).ConfigureAwait(false);

		// -- 5. Optionally raise a batch-complete event for downstream consumers --

		if (raiseBatchComplete)
		{
			// The event reports one order with zero quantity and takes its job name from the
			// parent batch found in step 2.
			BatchComplete completeBatch = new()
			{
				Bh_id = pickBatchId,
				Bh_fu = "999",
				Bh_fu_bin = "999",
				Bh_orderCount = 1,
				Bh_qty = 0,
				Bh_wh = warehouseAssignedFacility,
				Bh_xRegion = linkedOrder.Oh_xRegion,
				Bh_orbJobName = parentBatch.Bh_orbJobName
			};

			// A supplied callback replaces the broadcast, so the event goes to exactly one of the
			// two.
			if (completeBatchAction != null)
			{
				completeBatchAction(completeBatch);
			}
			else
			{
				await Mediator.BroadcastAsync(completeBatch);
			}
		}

		return true;
	}
}
#pragma warning restore CS0618 // Type or member is obsolete
