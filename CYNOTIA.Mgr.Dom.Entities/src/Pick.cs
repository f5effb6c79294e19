/*
 * Records a quantity picked against one PickTicketLine. It keeps an LPN number and optional lot,
 * serial, LPN activity, user and device links. It has the same shape as Pack, but points at a pick
 * ticket line instead of a consolidation line and has no shipping package.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Pick : UniqueKeyedBaseEntity
{
    public Pick()
    {
        // LpnNumber starts empty rather than null. The required ticket line navigation starts as
        // null! until assigned.
        LpnNumber = string.Empty;
        PickTicketLine = null!;
    }

    public int Quantity { get; set; }

    public string LpnNumber { get; set; }

    public int? LotId { get; set; }

    public Lot? Lot { get; set; }

    public int? SerialId { get; set; }

    public Serial? Serial { get; set; }

    public Guid PickTicketLineId { get; set; }

    public PickTicketLine PickTicketLine { get; set; }

    public Guid? LpnActivityId { get; set; }

    public LpnActivity? LpnActivity { get; set; }

    public int? UserId { get; set; }

    public User? User { get; set; }

    public int? DeviceId { get; set; }

    public Device? Device { get; set; }
}
