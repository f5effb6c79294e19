using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

/// <summary>
/// The constructor gives an empty number and empty lists; Type is set by each subclass constructor.
/// </summary>
public abstract class Order : UniqueKeyedBaseEntity
{
    public Order() : base()
    {
        this.OrderNumber = string.Empty;
        this.OrderLines = new List<OrderLine>();
        this.PickTickets = new List<PickTicket>();
        this.Tags = new List<Tag>();
    }

    public string OrderNumber { get; set; }
    public string ClientOrderNumber { get; set; }
    public OrderType Type { get; set; }
    public OrderStatus Status { get; set; }

    /// <summary>
    /// Also known as "Priority" in certain scenarios. This will be evaluated
    /// during, at least, Allocation to determine which order gets inventory allocated first.
    /// The lower the number the higher the sequence.
    /// </summary>
    public int Sequence { get; set; }

    /// <summary>
    /// An overall note applicable to the whole order.
    /// </summary>
    public string Notes { get; set; }

    /// <summary>
    /// Exid from an outside system, like an ERP.
    /// </summary>
    public string ExternalId { get; set; }

    /// <summary>
    /// System that provided the Exid.
    /// </summary>
    public string ExternalSystem { get; set; }

    /// <summary>
    /// Order barcode to be printed on warehouse paperwork
    /// </summary>
    public string Barcode { get; set; }


    public string CustomField1 { get; set; }


    public string CustomField2 { get; set; }


    public string CustomField3 { get; set; }


    public string CustomField4 { get; set; }


    public DateTime? CustomField5 { get; set; }


    /// <summary>
    /// UTC datetime that the Order was placed.
    /// </summary>
    public DateTime? PlacedUtc { get; set; }

    /// <summary>
    /// UTC datetime that Picking of the Order started.
    /// </summary>
    public DateTime? InProgressUtc { get; set; }

    /// <summary>
    /// UTC datetime that Picking of the Order completed.
    /// </summary>
    public DateTime? PickingCompletedUtc { get; set; }

    /// <summary>
    /// UTC datetime that the Order was completed in full.
    /// The distinction between this and PickingCompletedUtc as being Packing, Staging, and Shipping.
    /// </summary>
    public DateTime? CompletedUtc { get; set; }


    /// <inheritdoc cref="Client"/>
    public int? ClientId { get; set; }
    /// <inheritdoc cref="Client"/>
    public Client Client { get; set; }


    /// <inheritdoc cref="OrderProcess"/>
    public Guid? OrderProcessId { get; set; }
    /// <inheritdoc cref="OrderProcess"/>
    public OrderProcess OrderProcess { get; set; }
    public List<OrderLine> OrderLines { get; set; }
    public List<PickTicket> PickTickets { get; set; }
    public List<Tag> Tags { get; set; }
}
