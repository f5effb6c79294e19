using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Constants;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

/// <summary>
/// The consolidation, pick ticket line and item are all required keys; lot, serial, short and
/// device are optional.
/// </summary>
public abstract class PickTicketConsolidationLine : UniqueKeyedBaseEntity
{
    protected PickTicketConsolidationLine() : base()
    {
        this.Consolidation = null;
        this.PickTicketLine = null;
        this.ItemMaster = null;
    }

    public int LineNumber { get; set; }
    /// <summary>
    /// Quantity is an int, so fractional quantities cannot be stored on a line.
    /// </summary>
    public int Quantity { get; set; }
    public PickTicketConsolidationLineType Type { get; set; }

    /// <summary>
    /// TRUE when extra inventory is found that wasn't accounted for with the allocations.
    /// </summary>
    public bool HasOverflow { get; set; }
    public string Notes { get; set; }

    /// <summary>The background color of the Pick Ticket Consolidation Line in Consolidation.</summary>
    public string BgColor { get; set; }
    /// <summary>The foreground color of the Pick Ticket Consolidation Line in Consolidation.</summary>
    public string FgColor { get; set; }


    /// <inheritdoc cref="Lot"/>
    public int? LotId { get; set; }
    /// <inheritdoc cref="Lot"/>
    public Lot Lot { get; set; }
    /// <inheritdoc cref="Serial"/>
    public int? SerialId { get; set; }
    /// <inheritdoc cref="Serial"/>
    public Serial Serial { get; set; }


    public Guid ConsolidationId { get; set; }
    public PickTicketConsolidation Consolidation { get; set; }
    public Guid PickTicketLineId { get; set; }
    public PickTicketLine PickTicketLine { get; set; }
    public int ItemMasterId { get; set; }
    public ItemMaster ItemMaster { get; set; }
    public Guid? ShortId { get; set; }
    public PickTicketConsolidationLineShort Short { get; set; }
    public Guid? LpnActivityId { get; set; }
    public LpnActivity LpnActivity { get; set; }
    public int? DeviceId { get; set; }
    public Device Device { get; set; }
    [Obsolete] public int? CurrentCartId { get; set; }
    [Obsolete] public Cart CurrentCart { get; set; }
    [Obsolete] public int? PreviousCartId { get; set; }
    [Obsolete] public Cart PreviousCart { get; set; }
}
