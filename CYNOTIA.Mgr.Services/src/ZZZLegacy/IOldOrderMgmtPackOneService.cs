/*
 * Obsolete pack-one contract for assigning orders to a cart type and removing them, batching
 * orders, listing a batch, completing packout and undoing verification or packing. Every member
 * returns an ErrorOr result. Packout completion and problem-pick recording take caller-supplied
 * actions for printing and host or pack-complete events, so the caller decides how those are
 * raised.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.PackOne;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete("Use IPackOneService instead. This interface will be removed after all clients are migrated to the new order management functionality.")]
public interface IOldOrderMgmtPackOneService
{
    Task<ErrorOr<Success>> AssignOrdersToPackOneCartTypeAsync(int cartTypeId, IEnumerable<int> orderIds);
    Task<ErrorOr<Success>> UnassignOrdersFromPackOneCartTypeAsync(IEnumerable<int> orderIds);
    Task<ErrorOr<IEnumerable<int>>> BatchOrdersAsync(OldOrderMgmtPackOneBatchOrders data);
    Task<ErrorOr<IEnumerable<PackOneOrder>>> GetPackOneOrdersByBatchIdAsync(int batchId);
    Task<ErrorOr<int>> CompletePackOnePackoutAsync(int userId, int deviceId, PackOneCompletePackout data, Action<int,int> printTrigger, Action<PackOneComplete> hostTrigger);
    Task<ErrorOr<int>> UnverifyPackOneOrderAsync(int userId, int orderId);
    Task<ErrorOr<int>> UnPackOrderForBatchRemoval(int userId, int orderId);
    /// <summary>
    /// Returns the same shipping-box response type as the packing contract's problem-pick method,
    /// so both problem-pick paths share one result shape.
    /// </summary>
    Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> RecordPackOneProblemPickAsync(int deviceId, int lineId, int pickedQty, int quantity, int reasonCodeId, string notes, Action<FulfillmentPackComplete> packCompleteAction);
}
