namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the blind-receiving-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupReceivingBlindSettings
{
    /// <summary>
    /// All flags start false; this section is separate from the normal receiving section even where
    /// flag names match.
    /// </summary>
    public bool EnableBlindReceivingApp { get; set; }
    public bool RestrictReceiptsByArea { get; set; }
    public bool RestrictReceiptsByZone { get; set; }
    public bool ReceiveToStorage { get; set; }
    public bool AutoApprovePurchaseOrderReceipts { get; set; }
    public bool AllowOnTheFlyItemCreation { get; set; }
    public bool RequireScanEach { get; set; }
}
