using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Blind receiving. Per its remark, RequireScanEach also allows auto-receiving when the scanned
/// count matches the count to receive.
/// </summary>
public class UserGroupReceivingBlindSettings : BaseEntity
{
    /// <summary>
    /// Whether blind receiving is enabled for this group.
    /// </summary>
    public bool EnableBlindReceivingApp { get; set; }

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
    /// Whether to receive directly into storage for items with PAW enabled.
    /// </summary>
    /// <remarks>Deprecated in favor of 'Auto Putaway blind receipts' system setting</remarks>
    public bool ReceiveToStorage { get; set; }

    /// <summary>
    /// Whether to automatically approve Purchase Order over receipts to avoid stock discrepancy.
    /// </summary>
    public bool AutoApprovePurchaseOrderReceipts { get; set; }

    /// <summary>
    /// Whether to allow on the fly creation of items when user attempts to blind receive an unknown item.
    /// </summary>
    public bool AllowOnTheFlyItemCreation { get; set; }

    /// <summary>
    /// Requires that users scan item barcode for each unit.
    /// </summary>
    /// <remarks>This setting also allows for the auto-receiving of anonymous receipts when RequireScanEach and the number of scanned items matches the number of items to receive.</remarks>
    public bool RequireScanEach { get; set; }
}
