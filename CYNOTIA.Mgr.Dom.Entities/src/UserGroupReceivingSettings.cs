using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Receiving has two separate zone restrictions, one for purchase orders and one for receipts.
/// EnableMultiItemOverride only matters with RestrictReceiptsByZone set.
/// </summary>
public class UserGroupReceivingSettings : BaseEntity
{
    /// <summary>
    /// Whether receiving is enabled for this group.
    /// </summary>
    public bool EnableReceivingApp { get; set; }

    /// <summary>
    /// Deprecated.
    /// </summary>
    [Obsolete]
    public bool RestrictPurchaseOrdersByArea { get; set; }

    /// <summary>
    /// Whether to only allow receiving purchase orders with items from the user's permitted zones.
    /// </summary>
    public bool RestrictPurchaseOrdersByZone { get; set; }

    /// <summary>
    /// Deprecated.
    /// </summary>
    [Obsolete]
    public bool RestrictReceiptsByArea { get; set; }

    /// <summary>
    /// Whether to only allow receiving into the user's permitted zones.
    /// </summary>
    public bool RestrictReceiptsByZone { get; set; }

    /// <summary>
    /// Whether to allow selecting multiple overlapping PO items. Only useful when RestrictReceiptsByZone is enabled.
    /// </summary>
    public bool EnableMultiItemOverride { get; set; }

    /// <summary>
    /// Whether to allow the user to receive all PO items on the selected receipt without line-by-line seizure beforehand.
    /// </summary>
    public bool EnableReceiveAll { get; set; }

    /// <summary>
    /// Whether to allow over receiving assuming the order allows over receiving.
    /// </summary>
    public bool AllowOverReceiving { get; set; }

    /// <summary>
    /// Whether to receive directly into storage for items with PAW enabled.
    /// </summary>
    /// <remarks>Deprecated in favor of 'Auto Putaway blind receipts' system setting</remarks>
    public bool ReceiveToStorage { get; set; }

    /// <summary>
    /// Whether auto approval of receipts is enabled.
    /// </summary>
    public bool AutoApprovePurchaseOrderReceipts { get; set; }

    /// <summary>
    /// Whether to require scanning item for each unit during receipt.
    /// </summary>
    public bool RequireScanEach { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for receipts.
    /// </summary>
    public bool AllowTapSelection { get; set; }
}
