using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

/// <summary>
/// Belongs to exactly one order, since OrderId is not nullable.
/// </summary>
public abstract class PickTicketConsolidation : UniqueKeyedBaseEntity
{
    protected PickTicketConsolidation() : base()
    {
        this.PickTicketConsolidationNumber = string.Empty;
        this.Order = null;
        this.PickTickets = new List<PickTicket>();
        this.Lines = new List<PickTicketConsolidationLine>();
    }

    /// <summary>
    /// An int number that is kept separately from the string PickTicketConsolidationNumber.
    /// </summary>
    public int ConsolidationNumber { get; set; }
    public string PickTicketConsolidationNumber { get; set; }
    public PickTicketConsolidationType Type { get; set; }
    public PickTicketConsolidationStatus Status { get; set; }

    /// <summary>
    /// The lower the number the higher is the sequence.
    /// This is primarily used by Picking Process.
    /// </summary>
    public int Sequence { get; set; }
    public string? Notes { get; set; }


    /// <summary>
    /// UTC datetime that this Pick Ticket Consolidation was started.
    /// </summary>
    public DateTime? InProgressUtc { get; set; }

    /// <summary>
    /// UTC datetime that the Pick Ticket Consolidation was completed in full.
    /// </summary>
    public DateTime? CompletedUtc { get; set; }


    /// <summary>
    /// UTC datetime that this Pick Ticket Consolidation was cancelled.
    /// </summary>
    public DateTime? CancelledUtc { get; set; }


    /// <inheritdoc cref="Abstract.Order"/>
    public Guid OrderId { get; set; }
    /// <inheritdoc cref="Abstract.Order"/>
    public Order Order { get; set; }
    /// <inheritdoc cref="Facility"/>
    public Guid? FacilityId { get; set; }
    /// <inheritdoc cref="Facility"/>
    public Facility Facility { get; set; }

    public List<PickTicket> PickTickets { get; set; }
    public List<PickTicketConsolidationLine> Lines { get; set; }
}
