/*
 * Pick ticket source types; SalesOrder is 0 and WorkOrder is 1.
 */
namespace CYNOTIA.Mgr.Services.Picking.Enums;

public enum PickTicketSourceType
{
    SalesOrder,
    WorkOrder
}
