/*
 * Records a quantity shorted on one PickTicketLine. It links that short to the consolidation lines
 * involved and keeps a list of the short actions performed. The constructor starts both lists
 * empty and leaves the line navigation as null! until assigned.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PickTicketConsolidationLineShort : UniqueKeyedBaseEntity
{
    public PickTicketConsolidationLineShort()
    {
        PickTicketLine = null!;
        ConsolidationLines = new List<PickTicketConsolidationLine>();
        ShortsPerformed = new List<PickTicketConsolidationLineShortPerformed>();
    }

    /// <summary>
    /// This total is stored separately from the ShortedQuantity on each performed entry. Nothing in
    /// this class sums them or checks that they agree.
    /// </summary>
    public int ShortedQuantity { get; set; }

    public Guid PickTicketLineId { get; set; }

    public PickTicketLine PickTicketLine { get; set; }

    public List<PickTicketConsolidationLine> ConsolidationLines { get; set; }

    public List<PickTicketConsolidationLineShortPerformed> ShortsPerformed { get; set; }
}
