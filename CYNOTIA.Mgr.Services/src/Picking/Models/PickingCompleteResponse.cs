/*
 * Outcome of a pick: line quantities and status, flags for ticket and batch being fully picked,
 * and remaining lots; AvailableLots starts null, having no default.
 */
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickingCompleteResponse
{
    public int ExpectedQuantity { get; set; }
    public int PickedQuantity { get; set; }
    public int PickStatus { get; set; }
    public bool PickTicketIsPickedComplete { get; set; }
    public bool BatchIsPickedComplete { get; set; }

    public Guid? PickTicketId { get; set; }
    public Guid? LineId { get; set; }
    public List<ServiceLot> AvailableLots { get; set; }
}
