/*
 * Logs one short action against a PickTicketConsolidationLineShort, found through ShortId. It
 * stores the quantity and an optional reason code and user. Short starts as null! until assigned.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PickTicketConsolidationLineShortPerformed : UniqueKeyedBaseEntity
{
    public PickTicketConsolidationLineShortPerformed()
        => Short = null!;

    public int ShortedQuantity { get; set; }

    public Guid ShortId { get; set; }

    public PickTicketConsolidationLineShort Short { get; set; }

    /// <summary>
    /// The reason code and user are both nullable, so a performed short can be stored without
    /// either.
    /// </summary>
    public int? ReasonCodeId { get; set; }

    public ReasonCode? ReasonCode { get; set; }

    public int? UserId { get; set; }

    public User? User { get; set; }
}
