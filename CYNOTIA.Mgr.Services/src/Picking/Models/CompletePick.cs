namespace CYNOTIA.Mgr.Services.Picking.Models;

/// <summary>
/// Input for completing a pick. The two trigger callbacks let the host react when the ticket or
/// batch finishes.
/// </summary>
public class CompletePick
{
    public CompletePick()
    {
        // Starts empty so callers can add lot and serial entries without a null check.
        LotSerials = [];
    }

    public Guid PickTicketId { get; set; }
    public int FulfillmentId { get; set; }
    public int LocationId { get; set; }
    /// <summary>
    /// Set only when a pick is split to a second location.
    /// </summary>
    public int? SplitPickLocationId { get; set; }
    public int ItemId { get; set; }
    public int? CartId { get; set; }
    public Guid? LineId { get; set; }
    public int PickQty { get; set; }
    public int UserId { get; set; }
    public int DeviceId { get; set; }
    public List<PickTicketLotSerial> LotSerials { get; set; }
    public string? BatchName { get; set; }

    // optional on success pick ticket complete via side-effect triggers to host services
    public Action<Guid>? PickTicketCompleteHostTrigger { get; set; }

    // optional on success pc batch complete via side-effect triggers to host services
    public Action<Guid, string>? BatchCompleteHostTrigger { get; set; }
}
