namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the replen-pick-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupReplenPickSettings
{
    /// <summary>
    /// All flags default to false, so a new replen-pick section starts with the app disabled.
    /// </summary>
    public bool EnableReplenPickApp { get; set; }
    public bool RestrictReplenPickByArea { get; set; }
    public bool RestrictReplenPickByZone { get; set; }
    public bool RequireLocationScan { get; set; }
    public bool RequireScanEach { get; set; }
    public bool AllowTapSelection { get; set; }
    public bool AllowLotSelection { get; set; }
}
