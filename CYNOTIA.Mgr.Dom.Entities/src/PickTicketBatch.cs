/*
 * Groups pick tickets under a name, number, status and sequence, with an optional device. The
 * constructor sets Name to empty and creates an empty PickTickets list.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PickTicketBatch : UniqueKeyedBaseEntity
{
    public PickTicketBatch()
    {
        Name = string.Empty;
        PickTickets = new List<PickTicket>();
    }

    public string Name { get; set; }

    public int BatchNumber { get; set; }

    public PickTicketBatchStatus Status { get; set; }

    public int Sequence { get; set; }

    public string? Notes { get; set; }

    /// <summary>
    /// The device is optional, so a batch can exist with no device assigned.
    /// </summary>
    public int? DeviceId { get; set; }

    public Device? Device { get; set; }

    public List<PickTicket> PickTickets { get; set; }

    /// <summary>
    /// The obsolete cart link is still kept as a nullable int id with its navigation.
    /// </summary>
    [Obsolete]
    public int? CartId { get; set; }

    [Obsolete]
    public Cart? Cart { get; set; }
}
