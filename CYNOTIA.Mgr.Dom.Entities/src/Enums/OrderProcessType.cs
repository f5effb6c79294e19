/*
 * Process kinds: Fulfillable 0, which is the default, and WorkOrder 1.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum OrderProcessType
{
    Fulfillable,
    WorkOrder
}
