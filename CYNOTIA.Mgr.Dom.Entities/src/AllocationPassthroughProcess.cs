/*
 * Allocation process subtype that adds no members to its base.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AllocationPassthroughProcess : AllocationProcess
{
    public AllocationPassthroughProcess() { }
}
