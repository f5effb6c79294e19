using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Services.Allocation.Models;

/// <summary>
/// Written for AllocationService.ApplyLineStatusFilterAndAssignAllocationProcess.cs (not shipped):
/// what allocation learns about one pick ticket line, its facility and the allocation process that
/// applies.
/// </summary>
public class LineInfo
{
    public Guid? FacilityId { get; set; }
    public AllocationProcess? AllocationProcess { get; set; }
}
