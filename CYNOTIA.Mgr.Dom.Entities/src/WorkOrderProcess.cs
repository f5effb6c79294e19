/*
 * Order process subclass whose constructor fixes its Type to WorkOrder.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class WorkOrderProcess : OrderProcess
{
    public WorkOrderProcess() : base()
    {
        this.Type = OrderProcessType.WorkOrder;
    }
}
