/*
 * Describes one pick ticket for an Order. It holds its number, status, sequence, notes, custom
 * fields, progress timestamps and its lines and tags. It can link to a batch, picking process,
 * allocation process, facility, routing plan entry and pick ticket consolidation. Only the Order
 * link is required. The constructor sets the number string to empty, creates empty line and tag
 * lists, and leaves Order as a null! placeholder.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PickTicket : UniqueKeyedBaseEntity
{
    public PickTicket()
    {
        PickTicketNumber = string.Empty;
        Order = null!;
        PickTicketLines = new List<PickTicketLine>();
        Tags = new List<Tag>();
    }

    #region scalar properties

    /// <summary>
    /// TicketNumber is an int and PickTicketNumber is a string. They are stored separately, and
    /// nothing here keeps them consistent.
    /// </summary>
    public int TicketNumber { get; set; }

    public string PickTicketNumber { get; set; }

    public PickTicketStatus Status { get; set; }

    /// <summary>
    /// ShortageResidue is a stored flag only. No logic in this class sets or reads it.
    /// </summary>
    public bool ShortageResidue { get; set; }

    public int Sequence { get; set; }

    public string? Notes { get; set; }

    public string? CustomField1 { get; set; }

    public string? CustomField2 { get; set; }

    public string? CustomField3 { get; set; }

    public string? CustomField4 { get; set; }

    public DateTime? CustomField5 { get; set; }

    #endregion

    #region date times

    /// <summary>
    /// The progress timestamps are nullable UTC values, and null means the step was not recorded.
    /// </summary>
    public DateTime? InProgressUtc { get; set; }

    public DateTime? CompletedUtc { get; set; }

    #endregion

    #region relational properties

    public Guid OrderId { get; set; }

    public Order Order { get; set; }

    /// <summary>
    /// Every relation except Order uses a nullable Guid id, so a ticket can exist before it is
    /// batched, routed or consolidated.
    /// </summary>
    public Guid? BatchId { get; set; }

    public PickTicketBatch? Batch { get; set; }

    public Guid? PickingProcessId { get; set; }

    public PickingProcess? PickingProcess { get; set; }

    public Guid? AllocationProcessId { get; set; }

    public AllocationProcess? AllocationProcess { get; set; }

    public Guid? FacilityId { get; set; }

    public Facility? Facility { get; set; }

    public Guid? FulfillmentRoutingPlanEntryId { get; set; }

    public FulfillmentRoutingPlanEntry? FulfillmentRoutingPlanEntry { get; set; }

    public Guid? PickTicketConsolidationId { get; set; }

    public PickTicketConsolidation? PickTicketConsolidation { get; set; }

    public List<PickTicketLine> PickTicketLines { get; set; }

    public List<Tag> Tags { get; set; }

    /// <summary>
    /// The obsolete cart links still use int ids, unlike the Guid ids of the newer relations above.
    /// </summary>
    [Obsolete]
    public int? CartTypeId { get; set; }

    [Obsolete]
    public CartType? CartType { get; set; }

    [Obsolete]
    public int? CartCompartmentId { get; set; }

    [Obsolete]
    public CartCompartment? CartCompartment { get; set; }

    #endregion
}
