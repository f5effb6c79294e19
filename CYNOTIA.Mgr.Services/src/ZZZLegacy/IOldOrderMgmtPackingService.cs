/*
 * Obsolete packing contract whose members look up packing orders by scan or fulfillment number,
 * list their lines, and create, activate, reconfigure, close or delete shipping boxes. They also
 * pack lines into those boxes, override box weight and reprint print messages. Every member
 * returns an ErrorOr result. Members that can finish a box or a fulfillment take caller-supplied
 * actions for verify, box-complete, box-added and pack-complete events, so the caller chooses how
 * each event is raised.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Packing.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete("Use IPackingService instead. This interface will be removed after all clients are migrated to the new order management functionality.")]
public interface IOldOrderMgmtPackingService
{
    Task<ErrorOr<OldOrderMgmtGetPackingOrders>> GetPackingOrdersFromScanAsync(int deviceId, int userId, string data);
    Task<ErrorOr<OldOrderMgmtGetPackingOrders>> GetPackingOrdersByFulfillmentNumberAsync(int deviceId, int userId, string fulfillment);
    Task<ErrorOr<IEnumerable<OldOrderMgmtPackingOrderLine>>> GetPackingOrderLinesAsync(OldOrderMgmtGetPackingOrderLines data);
    Task<ErrorOr<IEnumerable<OldOrderMgmtPackingOrderLine>>> GetPackingOrderLinesWithAutoBoxAsync(OldOrderMgmtGetPackingOrderLinesWithAutoBoxData data);
    Task<ErrorOr<ShippingBox>> AutoCreatePackingBoxAsync(OldOrderMgmtCreatePackingBox data);
    /// <summary>
    /// Takes a List of fulfillment ids and three actions, one for each event type it is given.
    /// </summary>
    Task<ErrorOr<Success>> AutoPackAllAsync(List<int> fulfillmentIds, int deviceId, int userId, 
        Action<VerifyComplete> verifyCompleteAction,
        Action<PackingBoxComplete> packingBoxCompleteAction,
        Action<FulfillmentPackComplete> fulfillmentPackingCompleteAction);
    Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> RecordPackingProblemPickAsync(RecordPackingProblemPick data,
        Action<FulfillmentPackComplete> packCompleteAction);
    Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> GetShippingBoxesForOrderAsync(int orderId);
    Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> CreateShippingBoxAsync(OldOrderMgmtCreateShippingBoxData data, Action<PackingBoxAdded> boxAddedAction);
    /// <summary>
    /// Like RemoveItemFromShippingBoxAsync, takes a pack-complete action along with the box id and
    /// device id.
    /// </summary>
    Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> DeleteShippingBoxAsync(int shippingBoxId, int deviceId,
        Action<FulfillmentPackComplete> packCompleteAction);
    Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> ActivateShippingBoxAsync(int shippingBoxId, int deviceId);
    Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> RemoveItemFromShippingBoxAsync(int shippingBoxItemId, int deviceId,
        Action<FulfillmentPackComplete> packCompleteAction);
    Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> UpdateShippingBoxConfigAsync(OldOrderMgmtUpdateShippingBoxConfigData data);
    Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> UpdateCustomShippingBoxDimsAsync(OldOrderMgmtUpdateCustomBoxDimsData data);
    /// <summary>
    /// PackOrderLinesAsync and PackAllOrderLinesAsync take the same data type and return the same
    /// box list type.
    /// </summary>
    Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> PackOrderLinesAsync(OldOrderMgmtPackOrderLinesData data);
    Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> PackAllOrderLinesAsync(OldOrderMgmtPackOrderLinesData data);
    /// <summary>
    /// Closing one box and closing all boxes take the same three actions, so both share the
    /// box-complete, box-added and pack-complete wiring.
    /// </summary>
    Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> CloseShippingBoxAsync(OldOrderMgmtCloseShippingBoxData data, Action<PackingBoxComplete> boxCompleteAction, Action<PackingBoxAdded> boxAddedAction, Action<FulfillmentPackComplete> packCompleteAction);
    Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> CloseAllShippingBoxesAsync(OldOrderMgmtCloseAllShippingBoxesData data, Action<PackingBoxComplete> boxCompleteAction, Action<PackingBoxAdded> boxAddedAction, Action<FulfillmentPackComplete> packCompleteAction);
    /// <summary>
    /// Takes a decimal weight and reports only success or error, not a box list.
    /// </summary>
    Task<ErrorOr<Success>> OverrideShippingBoxWeightAsync(int shippingBoxId, decimal weight);
    Task<ErrorOr<List<PackingPrintMessage>>> ReprintPrintMessagesAsync(OldOrderMgmtReprintPrintMessagesData data);
}
