/*
 * A link row that joins one Order to one Tag by their Guid ids. Both navigations start as null!
 * until assigned.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

public class OrderTag : UniqueKeyedBaseEntity
{
    public OrderTag()
    {
        Order = null!;
        Tag = null!;
    }

    public Guid OrderId { get; set; }

    public Order Order { get; set; }

    public Guid TagId { get; set; }

    public Tag Tag { get; set; }
}
