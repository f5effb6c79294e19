using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Join row linking one pick ticket to one tag. Many-to-many, one row per pair.
/// </summary>
public class PickTicketTag : UniqueKeyedBaseEntity
{
    public PickTicketTag()
    {
        PickTicket = null!;
        Tag = null!;
    }

    // The pick ticket we are associating
    public Guid PickTicketId { get; set; }
    public PickTicket? PickTicket { get; set; }

    // The tag we are associating the pick ticket to
    public Guid TagId { get; set; }
    public Tag? Tag { get; set; }
}
