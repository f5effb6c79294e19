namespace CYNOTIA.Mgr.Services.Lots.Models;

/// <summary>
/// What a successful lot merge changed, returned to the caller.
/// </summary>
public class MergeLotsResult
{
    /// <summary>
    /// Lot numbers rather than ids, so the caller can report the merge even though the source lot
    /// is gone.
    /// </summary>
    public string SourceLotNumber { get; set; } = string.Empty;
    public string DestinationLotNumber { get; set; } = string.Empty;

    /// <summary>Source inventory records moved onto the destination lot.</summary>
    public int InventoryMoved { get; set; }

    /// <summary>Source inventories merged into an existing destination inventory.</summary>
    public int InventoryCombined { get; set; }

    /// <summary>Total on-hand quantity that changed hands.</summary>
    public int QuantityMoved { get; set; }

    /// <summary>Non-inventory references re-pointed onto the destination lot.</summary>
    public int ReferencesMoved { get; set; }

    /// <summary>
    /// Counted apart from ReferencesMoved, which counts re-pointed references.
    /// </summary>
    public int LotNumberReferencesRewritten { get; set; }

    /// <summary>
    /// Reports whether the destination lot now carries the source lot's expiration date.
    /// </summary>
    public bool ExpirationDateTaken { get; set; }
}
