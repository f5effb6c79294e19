/*
 * Order subclass whose constructor sets Type to WorkOrder. It adds an optional facility and a link
 * back to an originating order line.
 */
using System;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class WorkOrder : Order
{
    public WorkOrder() : base()
    {
        this.Type = OrderType.WorkOrder;
    }

    public Guid? FacilityId { get; set; }
    public Facility Facility { get; set; }
    public ItemOrderLineWorkOrderLink OriginatingOrderLineLink { get; set; }
}
