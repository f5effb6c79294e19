/*
 * Defines a named picking process with a pick method, display colours and a description. It links
 * to the order processes and pick tickets that use it, and to carts through PickingProcessToCart
 * rows. The constructor starts all three lists empty.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PickingProcess : UniqueKeyedBaseEntity
{
    public PickingProcess()
    {
        Name = string.Empty;
        AssociatedOrderProcesses = new List<OrderProcess>();
        AssociatedPickTickets = new List<PickTicket>();
        Carts = new List<PickingProcessToCart>();
    }

    public string Name { get; set; }

    public string? Description { get; set; }

    public PickMethod PickMethod { get; set; }

    public string? BgColor { get; set; }

    public string? FgColor { get; set; }

    public List<OrderProcess> AssociatedOrderProcesses { get; set; }

    public List<PickTicket> AssociatedPickTickets { get; set; }

    /// <summary>
    /// Carts are reached through the join entity rather than directly, because each
    /// PickingProcessToCart row holds the Cart id and navigation.
    /// </summary>
    public List<PickingProcessToCart> Carts { get; set; }
}
