/*
 * Abstract order process entity that ties orders to a required picking process id and to an
 * optional allocation process and an optional routing process. It also carries allocation trigger
 * flags, display colors and user-group links. The constructor starts the name empty, leaves the
 * picking navigation null and creates empty user-group and order lists.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

public abstract class OrderProcess : UniqueKeyedBaseEntity
{
    public OrderProcess() : base()
    {
        this.Name = string.Empty;
        this.PickingProcess = null;
        this.UserGroups = new List<OrderProcessToUserGroup>();
        this.AssociatedOrders = new List<Order>();
    }

    public string Name { get; set; }
    public string Description { get; set; }
    public OrderProcessType Type { get; set; }
    /// <summary>
    /// Flags value, so one setting can combine PickTicketCreated, PickTicketBatched and
    /// PickTicketStarted; None (0) means no trigger bit is set.
    /// </summary>
    public AllocationTriggers AllocationTriggers { get; set; }

    /// <summary>
    /// Order background color
    /// </summary>
    public string BgColor { get; set; }

    /// <summary>
    /// Order foreground color
    /// </summary>
    public string FgColor { get; set; }

    /// <inheritdoc cref="PickingProcess"/>
    public Guid PickingProcessId { get; set; }
    /// <inheritdoc cref="PickingProcess"/>
    public PickingProcess PickingProcess { get; set; }


    /// <inheritdoc cref="AllocationProcess"/>
    public Guid? AllocationProcessId { get; set; }
    /// <inheritdoc cref="AllocationProcess"/>
    public AllocationProcess AllocationProcess { get; set; }

    public Guid? RoutingProcessId { get; set; }
    public FulfillmentRoutingProcess RoutingProcess { get; set; }

    public List<OrderProcessToUserGroup> UserGroups { get; set; }
    public List<Order> AssociatedOrders { get; set; }
}
