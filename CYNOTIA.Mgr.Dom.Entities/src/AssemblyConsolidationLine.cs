/*
 * Consolidation line whose constructor fixes Type to Assembly and starts an empty list of the
 * assembly consumptions linked to it.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AssemblyConsolidationLine : PickTicketConsolidationLine
{
    public AssemblyConsolidationLine()
    {
        Type = PickTicketConsolidationLineType.Assembly;
        Consumptions = new List<AssemblyConsumption>();
    }

    public List<AssemblyConsumption> Consumptions { get; set; }
}
