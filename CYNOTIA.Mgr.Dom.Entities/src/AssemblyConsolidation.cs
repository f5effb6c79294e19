/*
 * A pick-ticket consolidation whose constructor fixes its Type to Assembly.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AssemblyConsolidation : PickTicketConsolidation
{
    public AssemblyConsolidation() => Type = PickTicketConsolidationType.Assembly;
}
