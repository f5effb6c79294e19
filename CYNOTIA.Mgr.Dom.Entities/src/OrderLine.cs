/*
 * Abstract base for order lines. Each line belongs to one Order by Guid and holds a line number,
 * quantity, kind, notes, external id and display colours. The protected constructor sets Order to
 * null! and leaves linking to the caller.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public abstract class OrderLine : UniqueKeyedBaseEntity
{
    protected OrderLine() =>
        Order = null!;

    public int LineNumber { get; set; }

    public int Quantity { get; set; }

    /// <summary>
    /// OrderLineKind is stored as a plain enum value on the base class. Nothing here checks it
    /// against the runtime type of the line.
    /// </summary>
    public OrderLineKind OrderLineKind { get; set; }

    public string? Notes { get; set; }

    public string? ExternalId { get; set; }

    public string? BgColor { get; set; }

    public string? FgColor { get; set; }

    public Guid OrderId { get; set; }

    public Order Order { get; set; }
}
