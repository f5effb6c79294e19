/*
 * Order 0, PickTicket 1, OrderFulfillment 2; ShippingPackage is pinned at 4, so no member has the
 * value 3.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum TaggableEntityType
{
    Order,
    PickTicket,
    OrderFulfillment,
    ShippingPackage = 4
}
