namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum OrderType
{
    /// <summary>
    /// SalesOrder is zero, so an unset type reads as a sales order.
    /// </summary>
    SalesOrder,
    TransferOrder, //similar to a PO - TRANSACTION
    WorkOrder //work orders are their own entity and are used for assembly and production
}
