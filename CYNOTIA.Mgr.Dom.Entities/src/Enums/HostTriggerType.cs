/*
 * Host trigger events in numbered ranges: OrderComplete 0 through FulfillmentComplete 13 count
 * implicitly, StagedItem is pinned at 104 and the members after it count up from there, and CUSTOM
 * stands alone at 999999. No member has a value from 14 to 103.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum HostTriggerType
{
    OrderComplete,
    PickComplete,
    VerifyComplete,
    PutComplete,
    PullComplete,
    MoveComplete,
    PoRecieve,
    PoPutaway,
    CycleCountComplete,
    PackingOrderComplete, //UNKNOWN NOT TRACE POINT
    PackingBoxAdded, //UNKNOWN NOT TRACE POINT
    PackingBoxComplete, //UNKNOWN NOT TRACE POINT
    FulfillmentPackComplete, //UNKNOWN NOT TRACE POINT
    FulfillmentComplete, //UNKNOWN NOT TRACE POINT
    //web exclusive
    StagedItem = 104,
    /// <summary>
    /// Counts on from the pinned 104, so BatchComplete is 105.
    /// </summary>
    BatchComplete,
    PoComplete,
    WeightCalculated,
    ReprintMessage,
    OrderLock,
    PackOneComplete,
    OrderSplit,
    OrderEdit,
    CellPackComplete,
    ReplenishmentPickComplete,
    ReplenishmentPutComplete,
    PickTicketPickedComplete,
    OrderFulfillmentPackedComplete,
    PickTicketBatchPickedComplete,
    ShippingPackageCreated,
    ShippingPackageClosed,
    SalesOrderPackedComplete,
    SalesOrderCreated,
    FulfillableConsolidationPackedComplete,
    OrderFulfillmentCreated,
    OrderCreate,
    SalesOrderPickedComplete,
    WorkOrderCreated,
    WorkOrderPickedComplete,
    WorkOrderAssemblyComplete,
    PickTicketCreated,
    PickTicketBatchCreated,
    FulfillableConsolidationCreated,
    InventoryPutComplete,
    InventoryPullComplete,
    InventoryMoveComplete,
    PurchaseOrderReceive,
    PurchaseOrderPutaway,
    InventoryCycleCountComplete,
    PurchaseOrderComplete,
    InventoryReplenishmentPickComplete,
    InventoryReplenishmentPutComplete,
    /// <summary>
    /// InventoryReplenishmentPutComplete is 141, so the explicit 142 matches the implicit next
    /// value.
    /// </summary>
    PrintJobReprint = 142,
    
    //generic exposure of event for the future
    CUSTOM = 999999,
}
