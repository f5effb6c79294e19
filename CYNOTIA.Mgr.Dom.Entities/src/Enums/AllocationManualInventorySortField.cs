/*
 * Fields by which inventory can be sorted during manual allocation.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum AllocationManualInventorySortField
{
    Quantity,
    AllocationSequence,
    CreatedDate,
    LotExpirationDate,
    LocationPickSequence
}
