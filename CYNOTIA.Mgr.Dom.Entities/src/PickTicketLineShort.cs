/*
 * Groups the shortage recorded against one order line: the pick ticket lines that point here
 * through ShortId, and the PickTicketLineShortPerformed records, each tied back by its required
 * ShortId.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PickTicketLineShort : UniqueKeyedBaseEntity
{
    public PickTicketLineShort()
    {
        OrderLine = null!;
        PickTicketLines = new();
        ShortsPerformed = new List<PickTicketLineShortPerformed>();
    }
    
    public Guid OrderLineId { get; set; }
    public ItemOrderLine? OrderLine { get; set; }

    public List<PickTicketLine> PickTicketLines { get; set; }
    public List<PickTicketLineShortPerformed> ShortsPerformed { get; set; }
} 
