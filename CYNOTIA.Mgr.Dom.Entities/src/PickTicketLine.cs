using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Pick ticket line: one item and quantity on a pick ticket, tied to the order line it fulfils,
/// with the lot, serial, location and source LPN it resolved to.
/// </summary>
public class PickTicketLine : UniqueKeyedBaseEntity
{
    /// <summary>
    /// Required navigations start as null! so the non-nullable checks stay quiet until the entity
    /// is loaded or attached. The collections start empty so callers can add without a null check.
    /// </summary>
    public PickTicketLine()
    {
        PickTicket = null!;
        OrderLine = null!;
        ItemMaster = null!;
        ConsolidationLines = new();
        Picks = new List<Pick>();
        ShortsPerformed = new List<PickTicketLineShortPerformed>();
    }

    /// <summary>
    /// Position of the line within its pick ticket.
    /// </summary>
    public int LineNumber { get; set; }

    /// <summary>
    /// Quantity requested for this line. Picks and shorts are tracked against it.
    /// </summary>
    public int Quantity { get; set; }
    
    public bool PickActive { get; set; }
    
    public PickStatus PickStatus { get; set; }
    
    public string? PickedBy { get; set; }
    
    public string? Notes { get; set; } // Used to add notes about picks and shorts. Loading this instance won't load the picks or shorts 
    
    public bool HasOverflow { get; set; }
    
    public string? BgColor { get; set; }
    
    public string? FgColor { get; set; }
    
    public DateTime? PickingStartedUtc { get; set; }
    
    public DateTime? PickingCompletedUtc { get; set; }
    
    public DateTime? LastAllocationUtc { get; set; }

    /// <summary>
    /// Stays null until allocation runs. Code that reads it before then must handle the null.
    /// </summary>
    public int? LotId { get; set; } // The resolved lot used to fulfill the request. First populated during Allocation
    public Lot? Lot { get; set; }
    
    public int? SerialId { get; set; } // The resolved serial used to fulfill the request. First populated during Allocation
    public Serial? Serial { get; set; }
    
    public int? PickLocationId { get; set; } // The resolved location used to fulfill the request. First populated during Allocation
    public Location? PickLocation { get; set; }
    
    /// <summary>
    /// The LPN the pick is taken from. It is optional, since a line can be picked straight from a
    /// location.
    /// </summary>
    public Guid? PickSourceLpnId { get; set; } 
    public Lpn? PickSourceLpn { get; set; }
    
    // What we are trying to fulfill
    public int ItemMasterId { get; set; }
    public ItemMaster? ItemMaster { get; set; }

    // The pick ticket this is associated to
    public Guid PickTicketId { get; set; }
    public PickTicket? PickTicket { get; set; }

    // The order line within the pick ticket we are trying to pick for.
    public Guid OrderLineId { get; set; }
    public ItemOrderLine? OrderLine { get; set; }

    // We store this directly on the pick ticket line since only one short per pick ticket line can exist
    public Guid? ShortId { get; set; }
    /// <summary>
    /// Set only while this line has an open short. The history of shorts is kept in
    /// ShortsPerformed.
    /// </summary>
    public PickTicketLineShort? Short { get; set; }

    public Guid? LpnActivityId { get; set; }
    public LpnActivity? LpnActivity { get; set; }

    public int? DeviceId { get; set; }
    public Device? Device { get; set; }

    public Guid? ConsolidationShortId { get; set; }
    /// <summary>
    /// A short raised through a consolidation line. It is kept apart from Short.
    /// </summary>
    public PickTicketConsolidationLineShort? ConsolidationShort { get; set; }

    // Have a list of the related consolidation lines that may reference this pick ticket as a source line
    public List<PickTicketConsolidationLine> ConsolidationLines { get; set; }
    public List<Pick> Picks { get; set; }
    
    // These are the shorts that have been performed previously on this line
    public List<PickTicketLineShortPerformed> ShortsPerformed { get; set; }

    #region Obsoleted Stuff

    /// <summary>
    /// Kept for legacy records only. New code should not read or write it.
    /// </summary>
    [Obsolete] public int? CurrentCartId { get; set; }
    [Obsolete] public Cart? CurrentCart { get; set; }
    [Obsolete] public int? PreviousCartId { get; set; }
    [Obsolete] public Cart? PreviousCart { get; set; }

    #endregion Obsoleted Stuff
    
    // Kit / BOM Awareness fields
    public Guid? OriginatingItemBomVersionId { get; set; }
    public ItemBomVersion? OriginatingItemBomVersion { get; set; }
    /// <summary>
    /// True when this line was expanded from a kit or BOM. OriginatingItemBomVersionId then names
    /// the version it came from.
    /// </summary>
    public bool IsBundleComponent { get; set; }
}
