using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the inventory put-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupInvPutSettings
{
    public bool EnableInvPutApp { get; set; }
    public bool RestrictPutByArea { get; set; }
    public bool RestrictPutByZone { get; set; }
    public bool RequireItemQtyScan { get; set; }
    public bool AllowTapSelection { get; set; }
    public bool AllowLotSelection { get; set; }
    /// <summary>
    /// As in the other inventory sections, the mode always carries a value, even when reason codes
    /// are disabled.
    /// </summary>
    public bool EnableReasonCodes { get; set; }
    public ReasonCodeMode ReasonCodeMode { get; set; }
}
