/*
 * Carries one user-group add or update request: top-level fields for identity, session timeout and
 * scan delay, plus one nested settings object for each app area. The constructor gives every
 * nested settings property its own fresh default instance. Callers can therefore set single flags,
 * such as PickingSettings.RequireItemScan, without checking for null first. Every flag inside
 * those objects starts false until a caller sets it.
 */
namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the Add/Update UserGroup command.
/// </summary>
public class AddOrUpdateUserGroup
{
    /// <summary>
    /// Runs for every new instance, including one built with object-initializer syntax, so any
    /// initializer values are applied over these defaults.
    /// </summary>
    public AddOrUpdateUserGroup()
    {
        // When the caller never sets UpdatedBy, the request records the literal SYSTEM rather than
        // null or an empty string.
        UpdatedBy = "SYSTEM";
        // Starts empty rather than null. Nothing here checks that a caller replaces it with a real
        // name.
        Name = string.Empty;
        // Each of the fifteen nested objects is created new per request, so two requests never
        // share a settings instance through this constructor.
        HomeSettings = new AddOrUpdateUserGroupHomeSettings();
        ReceivingSettings = new AddOrUpdateUserGroupReceivingSettings();
        ReceivingBlindSettings = new AddOrUpdateUserGroupReceivingBlindSettings();
        ReceivingPutawaySettings = new AddOrUpdateUserGroupReceivingPutawaySettings();
        PickingSettings = new AddOrUpdateUserGroupPickingSettings();
        PackingSettings = new AddOrUpdateUserGroupPackingSettings();
        PackOneSettings = new AddOrUpdateGroupPackOneSettings();
        AssemblySettings = new AddOrUpdateUserGroupAssemblySettings();
        ReplenPickSettings = new AddOrUpdateUserGroupReplenPickSettings();
        ReplenPutSettings = new AddOrUpdateUserGroupReplenPutSettings();
        CycleCountSettings = new AddOrUpdateUserGroupCycleCountSettings();
        InvPullSettings = new AddOrUpdateUserGroupInvPullSettings();
        InvPutSettings = new AddOrUpdateUserGroupInvPutSettings();
        InvMoveSettings = new AddOrUpdateUserGroupInvMoveSettings();
        InvBulkMoveSettings = new AddOrUpdateUserGroupInvBulkMoveSettings();
    }

    public int Id { get; set; }
    public string UpdatedBy { get; set; }
    public string Name { get; set; }
    public bool EnableSessionTimeout { get; set; }
    /// <summary>
    /// Nullable, so a request can leave the timeframe unset. Nothing in this class ties it to
    /// EnableSessionTimeout, and the unit is not stated here.
    /// </summary>
    public decimal? InactiveTimeframe { get; set; }
    /// <summary>
    /// A plain int that defaults to 0 when unset. Its unit is not defined in this class.
    /// </summary>
    public int RapidScanDelay { get; set; }

    /// <summary>
    /// The setters are public, so a caller can still replace any nested object with null after
    /// construction. The non-null defaults hold only until then.
    /// </summary>
    public AddOrUpdateUserGroupHomeSettings HomeSettings { get; set; }
    public AddOrUpdateUserGroupReceivingSettings ReceivingSettings { get; set; }
    public AddOrUpdateUserGroupReceivingBlindSettings ReceivingBlindSettings { get; set; }
    public AddOrUpdateUserGroupReceivingPutawaySettings ReceivingPutawaySettings { get; set; }
    public AddOrUpdateUserGroupPickingSettings PickingSettings { get; set; }
    public AddOrUpdateUserGroupPackingSettings PackingSettings { get; set; }
    /// <summary>
    /// This property's type is AddOrUpdateGroupPackOneSettings, which lacks the UserGroup part that
    /// the other settings type names carry.
    /// </summary>
    public AddOrUpdateGroupPackOneSettings PackOneSettings { get; set; }
    public AddOrUpdateUserGroupAssemblySettings AssemblySettings { get; set; }
    public AddOrUpdateUserGroupReplenPickSettings ReplenPickSettings { get; set; }
    public AddOrUpdateUserGroupReplenPutSettings ReplenPutSettings { get; set; }
    public AddOrUpdateUserGroupCycleCountSettings CycleCountSettings { get; set; }
    public AddOrUpdateUserGroupInvPullSettings InvPullSettings { get; set; }
    public AddOrUpdateUserGroupInvPutSettings InvPutSettings { get; set; }
    public AddOrUpdateUserGroupInvMoveSettings InvMoveSettings { get; set; }
    public AddOrUpdateUserGroupInvBulkMoveSettings InvBulkMoveSettings { get; set; }
}
