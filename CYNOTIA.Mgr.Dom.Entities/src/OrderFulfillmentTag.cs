/*
 * A link row that joins one OrderFulfillment to one Tag by their Guid ids. Both navigations start
 * as null! until a caller assigns them.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class OrderFulfillmentTag : UniqueKeyedBaseEntity
{
    public OrderFulfillmentTag()
    {
        OrderFulfillment = null!;
        Tag = null!;
    }

    public Guid OrderFulfillmentId { get; set; }

    public OrderFulfillment OrderFulfillment { get; set; }

    public Guid TagId { get; set; }

    public Tag Tag { get; set; }
}
