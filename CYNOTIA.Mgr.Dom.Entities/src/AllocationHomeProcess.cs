/*
 * Allocation process subtype that adds no members to its base.
 */
namespace CYNOTIA.Mgr.Dom.Entities;

public class AllocationHomeProcess : Abstract.AllocationProcess
{
    public AllocationHomeProcess() { }
}
