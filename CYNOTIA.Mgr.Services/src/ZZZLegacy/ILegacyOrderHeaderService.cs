/*
 * Declares order header operations for legacy callers, covering holds, completion, splitting,
 * resets, batch removal, custom fields, import, box closing and deletion. Many operations come in
 * pairs, one taking a user string and one without. Events such as pick, order, batch, split and
 * packing completion, and order lock changes, are delivered through Action callbacks the caller
 * passes in. Each caller therefore decides what happens for each event.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     This is used for <c>WMS Fusion</c>, legacy web APIs, and some controller actions only.
/// </summary>
[Obsolete("This is used for WMS Fusion, legacy web APIs, and some controller actions only.")]
public interface ILegacyOrderHeaderService
{
    /// <summary>
    /// The parameter is spelled orderHeaderid in both hold overloads but orderHeaderId in the
    /// release overloads, so named arguments must match each spelling.
    /// </summary>
    Task SetOrderHoldAsync(int orderHeaderid);
    Task SetOrderHoldAsync(int orderHeaderid, string user);
    Task SetOrderReleaseAsync(int orderHeaderId);
    Task SetOrderReleaseAsync(int orderHeaderId, string user);
    /// <summary>
    /// The PickComplete and OrderComplete callbacks are not nullable, so a caller with nothing to
    /// do still passes a lambda.
    /// </summary>
    Task CompleteOrderAsync(int id, Action<PickComplete> pickCompleteAction, Action<OrderComplete> orderCompleteAction);
    /// <summary>
    /// The user parameter is named users here, unlike the single user string of the other
    /// overloads.
    /// </summary>
    Task CompleteOrderAsync(int id, string users, Action<PickComplete> pickCompleteAction, Action<OrderComplete> orderCompleteAction);
    Task<bool> SplitOrderAsync(int orderHeaderId, LegacySplitOrderMethod method, Action<OrderSplit> orderSplitAction);
    Task<bool> SplitOrderByItemsAsync(int orderHeaderId, IEnumerable<int> itemMasterIds, Action<OrderSplit> orderSplitAction);
    Task<OrderDetail?> DuplicateOrderLineAsync(int orderLineId);
    Task ConvertEachesToCasesAsync(int orderId);
    /// <summary>
    /// The Action of IEnumerable of int lock callback has the same type as in ResetPicksAsync and
    /// RemoveFromBatchAsync.
    /// </summary>
    Task ResetInProcessAsync(int id, Action<IEnumerable<int>> orderLockAction);
    Task ResetInProcessAsync(int id, string user, Action<IEnumerable<int>> orderLockAction);
    Task<bool> RemoveFromBatchAsync(int id, Action<IEnumerable<int>> orderLockAction, Action<BatchComplete> completeBatchAction);
    /// <summary>
    /// Only this overload adds raiseBatchComplete, which defaults to true when omitted.
    /// </summary>
    Task<bool> RemoveFromBatchAsync(int id, string user, Action<IEnumerable<int>> orderLockAction, Action<BatchComplete> completeBatchAction, bool raiseBatchComplete = true);
    /// <summary>
    /// Returns ILegacyServiceResponse rather than bool, as DeleteOrderAsync does.
    /// </summary>
    Task<ILegacyServiceResponse> RemoveFromCellBatchAsync(int id, Action<IEnumerable<int>> orderLockAction, Action<BatchComplete> completeBatchAction);
    Task<bool> ResetPicksAsync(int id, Action<IEnumerable<int>> orderLockAction);
    Task<bool> ResetPicksAsync(int id, string user, Action<IEnumerable<int>> orderLockAction);
    /// <summary>
    /// This overload also takes lineIds alongside the user.
    /// </summary>
    Task<bool> ResetPicksAsync(int id, string user, IEnumerable<int> lineIds, Action<IEnumerable<int>> orderLockAction);
    Task<ErrorOr<Success>> SetCustomFieldAsync(int orderId, string value, string customField);
    Task<ErrorOr<Success>> ClearCustomFieldAsync(int orderId, string customField);
    /// <summary>
    /// orderCreateHostTrigger is the only nullable, optional callback in this interface, and it
    /// receives an int.
    /// </summary>
    Task<LegacyImportResponse> AddOrderAsync(LegacyImportOrderHeader order, Action<int>? orderCreateHostTrigger = null);
    /// <summary>
    /// Takes the PackingComplete and PackingBoxComplete callbacks and returns
    /// LegacyOperationResult, which no other member here uses.
    /// </summary>
    Task<LegacyOperationResult> CloseShippingBox(int shippingBoxId, string user, Action<PackingComplete> packingCompleteAction, Action<PackingBoxComplete> packingBoxCompleteAction);

    /// <summary>
    ///     Delete an Order!
    /// </summary>
    Task<ILegacyServiceResponse> DeleteOrderAsync(int orderId);
    /// <summary>
    /// Takes many order ids, unlike DeleteOrderAsync. deletedBy defaults to null and
    /// writeHistoryLog defaults to true.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(IEnumerable<int> orderIds, string? deletedBy = null, bool writeHistoryLog = true);
}
