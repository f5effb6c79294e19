/*
 * Reasons a sales order can be archived. Each member has an explicit number, so its value stays
 * the same even if the members are reordered.
 */
namespace CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;

public enum SalesOrderArchiveReason
{
    Cancelled = 0,
    Manual = 1,
    Expired = 2
}
