using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Receiving;

#pragma warning disable CS0618 // PerformOrderOperationsFrom / the PO model are obsolete but in use
/// <summary>
/// The ReceivingService pieces name enum values that the shipped enums spell differently. Each name
/// the pieces use is mapped here to the shipped value it stands for, so the pieces stay as written:
/// the "new"/host/advanced tablet mode is CynotiaFulfillment (as InventoryManagementService reads
/// it); a new PO is Available, an open or partly received one InProcess, one waiting for putaway
/// Received; a receipt still to put away is Received and a closed one Putaway; a receipt not yet
/// approved has approval None; receipt and putaway history rows are PoRecieveComplete and
/// PoPutawayComplete; a blind PO is a PurchaseOrder with BlindPo set.
/// </summary>
internal static class ReceivingTabletAppTypeNames
{
    extension(TabletAppType)
    {
        public static TabletAppType New => TabletAppType.CynotiaFulfillment;
        public static TabletAppType Host => TabletAppType.CynotiaFulfillment;
        public static TabletAppType AdvancedReceivingSingleLocation => TabletAppType.CynotiaFulfillment;
    }
}

internal static class ReceivingPoHeaderStatusNames
{
    extension(PoHeaderStatus)
    {
        public static PoHeaderStatus New => PoHeaderStatus.Available;
        public static PoHeaderStatus Open => PoHeaderStatus.InProcess;
        public static PoHeaderStatus PartiallyReceived => PoHeaderStatus.InProcess;
        public static PoHeaderStatus PutawayNeeded => PoHeaderStatus.Received;
    }
}

internal static class ReceivingPoHeaderTypeNames
{
    extension(PoHeaderType)
    {
        public static PoHeaderType Blind => PoHeaderType.PurchaseOrder;
    }
}

internal static class ReceivingPoDetailReceiptStatusNames
{
    extension(PoDetailReceiptStatus)
    {
        public static PoDetailReceiptStatus Open => PoDetailReceiptStatus.Received;
        public static PoDetailReceiptStatus Completed => PoDetailReceiptStatus.Received;
        public static PoDetailReceiptStatus Closed => PoDetailReceiptStatus.Putaway;
    }
}

internal static class ReceivingPoReceiptApprovalStatusNames
{
    extension(PoReceiptApprovalStatus)
    {
        public static PoReceiptApprovalStatus Pending => PoReceiptApprovalStatus.None;
        public static PoReceiptApprovalStatus ReceivedNotApproved => PoReceiptApprovalStatus.None;
    }
}

internal static class ReceivingHistoryLogRecordTypeNames
{
    extension(HistoryLogRecordType)
    {
        public static HistoryLogRecordType Receive => HistoryLogRecordType.PoRecieveComplete;
        public static HistoryLogRecordType ReceivingStandardPoReceipt => HistoryLogRecordType.PoRecieveComplete;
        public static HistoryLogRecordType Putaway => HistoryLogRecordType.PoPutawayComplete;
        public static HistoryLogRecordType ReceivingPoReceiveToStorage => HistoryLogRecordType.PoPutawayComplete;
    }
}
