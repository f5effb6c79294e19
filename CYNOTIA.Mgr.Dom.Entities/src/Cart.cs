/*
 * A labeled cart with a staging location. It links to the order details it currently and
 * previously held, PO detail receipts, cart types and picking processes. It also links to
 * pick-ticket lines and consolidation lines, each split into current and previous lists.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Deprecated in favor of the LPN implementation.
///     <br />
///     Will be removed in a future version.
/// </summary>
[Obsolete("Deprecated in favor of the LPN implementation. Will be removed in a future version.")]
public class Cart : LegacyEntity
{
    public Cart()
    {
        Label = string.Empty;
        CurrentCartOrderDetails = new HashSet<OrderDetail>();
        PreviousCartOrderDetails = new HashSet<OrderDetail>();
        PoDetailReceipts = new HashSet<PoDetailReceipt>();
        CartTypes = new HashSet<CartType>();
        // The constructor fills these five collections but leaves StagingLocation null.
        PickingProcesses = new List<PickingProcessToCart>();
    }

    public string Label { get; set; }
    public string StagingLocation { get; set; }
    public ICollection<OrderDetail> CurrentCartOrderDetails { get; set; }
    public ICollection<OrderDetail> PreviousCartOrderDetails { get; set; }
    public ICollection<PoDetailReceipt> PoDetailReceipts { get; set; }
    public ICollection<CartType> CartTypes { get; set; }
    public List<PickingProcessToCart> PickingProcesses { get; set; }

    /// <summary>
    /// These four pick-ticket and consolidation line lists are nullable and are not set by the
    /// constructor, so they stay null until assigned and readers must check them.
    /// </summary>
    public List<PickTicketLine>? CurrentCartPickTicketLines { get; set; }
    public List<PickTicketLine>? PreviousCartPickTicketLines { get; set; }

    public List<PickTicketConsolidationLine>? CurrentCartConsolidationLines { get; set; }
    public List<PickTicketConsolidationLine>? PreviousCartConsolidationLines { get; set; }
}
