/*
 * Receiving flags for a user-group request, all false by default. Restrictions by area and zone
 * are held separately for purchase orders and for receipts, giving four independent flags.
 */
namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the receiving-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupReceivingSettings
{
    public bool EnableReceivingApp { get; set; }
    /// <summary>
    /// The purchase-order restrictions here and the receipt restrictions below are stored
    /// separately, so either pair can be set without the other.
    /// </summary>
    public bool RestrictPurchaseOrdersByArea { get; set; }
    public bool RestrictPurchaseOrdersByZone { get; set; }
    public bool RestrictReceiptsByArea { get; set; }
    public bool RestrictReceiptsByZone { get; set; }
    public bool EnableMultiItemOverride { get; set; }
    public bool EnableReceiveAll { get; set; }
    public bool AllowOverReceiving { get; set; }
    /// <summary>
    /// The blind-receiving settings hold their own copies of this flag and of
    /// AutoApprovePurchaseOrderReceipts, so setting one here does not change those.
    /// </summary>
    public bool ReceiveToStorage { get; set; }
    public bool AutoApprovePurchaseOrderReceipts { get; set; }
    public bool RequireScanEach { get; set; }
    public bool AllowTapSelection { get; set; }
}
