namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the replen-put-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupReplenPutSettings
{
    /// <summary>
    /// All flags default to false; RequestPutToHomeLocation is a request flag only, with no
    /// location held here.
    /// </summary>
    public bool EnableReplenPutApp { get; set; }
    public bool RestrictReplenPutByArea { get; set; }
    public bool RestrictReplenPutByZone { get; set; }
    public bool RequireScanEach { get; set; }
    public bool AllowTapSelection { get; set; }
    public bool RequestPutToHomeLocation { get; set; }
    public bool AllowLotSelection { get; set; }
}
