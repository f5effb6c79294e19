/*
 * Configures manual allocation as three sort lists (order priority, order-line priority and
 * inventory depletion) plus an optional Score.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AllocationInventoryManualProcess : AllocationInventoryProcess
{
    public AllocationInventoryManualProcess()
    {
        // The lists start empty rather than null, so callers can add sorts without checking for
        // null first.
        OrderPrioritySorts = new List<AllocationManualOrderSort>();
        OrderLinePrioritySorts = new List<AllocationManualOrderLineSort>();
        InventoryDepletionSorts = new List<AllocationManualInventorySort>();
    }

    public double? Score { get; set; }
    public List<AllocationManualOrderSort> OrderPrioritySorts { get; set; }
    public List<AllocationManualOrderLineSort> OrderLinePrioritySorts { get; set; }
    public List<AllocationManualInventorySort> InventoryDepletionSorts { get; set; }
}
