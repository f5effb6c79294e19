/*
 * One manual order-line sort key, made of a field, a direction and a Sequence number.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AllocationManualOrderLineSort
{
    public AllocationManualOrderLineSortField Field { get; set; }
    public SortDirection Direction { get; set; }
    public int Sequence { get; set; }
}
