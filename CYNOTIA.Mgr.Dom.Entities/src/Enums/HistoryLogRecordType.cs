/*
 * History record kinds in two numbered ranges: members count up implicitly from OrderComplete at 0
 * to ReportedReceivingError at 50, StageOrder is pinned at 59, and a second range starts at 60.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum HistoryLogRecordType
{
    //values are used to derive the icon index for the task list
    OrderComplete,
    PickComplete,
    PullComplete,
    PutComplete,
    CycleCountComplete,
    PackingComplete,
    ReceiveComplete,
    AllocationComplete,
    MoveComplete,
    VerifyComplete,
    PoRecieveComplete,
    PoReopen,
    PoPutawayComplete,
    PackingBoxAdded,
    PackingBoxComplete,
    StageItem,
    ResetPicks,
    BatchComplete,
    PoComplete,
    ItemCreated,
    ItemUpdated,
    ItemDeleted,
    OrderCreated,
    ResetInProcess,
    ClearActiveFlag,
    RemoveFromBatch,
    OrderHold,
    OrderRelease,
    CalculatedWeight,
    InventoryAdd,
    PackingOrderCreated,
    PoCreated,
    InventoryRemoved,
    InventoryMoved,
    ApiInventoryAdd,
    ApiInventoryRemoved,
    PackOne,
    OrderDeleted,
    PutawayPoCreated,
    Reallocated,
    PackingItemAdded,
    AllocationButton,
    ReAllocateButton,
    UnAllocateButton,
    CellPick,
    CycleCountPerformed,
    ReplenPick,
    ReplenPut,
    UnpickOrder,
    ReportedPickError,
    /// <summary>
    /// Value 50; adding or reordering any member above shifts every later implicit value.
    /// </summary>
    ReportedReceivingError,
    /// <summary>
    /// Pinned at 59, so no member has a value from 51 to 58.
    /// </summary>
    StageOrder = 59,  //WMS Fusion left at 59

    //New ones for Order Management
    OrderFulfillmentCreated = 60,
    /// <summary>
    /// Explicit 61 equals the implicit next value; counting continues from here, so AssignedBatch
    /// ends at 77.
    /// </summary>
    PickTicketCreated = 61,
    PickTicketDeleted,
    OrderFulfillmentDeleted,
    ShortPickPerformed,
    PickTicketHold,
    PickTicketRelease,
    OrderFulfillmentHold,
    OrderFulfillmentRelease,
    PickTicketMerged,
    PickTicketConsolidationMerged,
    ResetPacks,
    PickTicketConsolidationCreated,
    PickTicketConsolidationDeleted,
    PickTicketCompleted,
    PickTicketConsolidationHold,
    PickTicketConsolidationRelease,
    AssignedBatch // a batch whose tickets went to a device (PickTicketBatchService)
}
