using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the inventory move-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupInvMoveSettings
{
    public bool EnableInvMoveApp { get; set; }
    public bool RestrictMoveByArea { get; set; }
    public bool RestrictMoveByZone { get; set; }
    public bool RequireItemQtyScan { get; set; }
    public bool AllowTapSelection { get; set; }
    public bool AllowLotSelection { get; set; }
    /// <summary>
    /// ReasonCodeMode is stored independently of EnableReasonCodes; an unset mode is the enum's
    /// zero value, not null.
    /// </summary>
    public bool EnableReasonCodes { get; set; }
    public ReasonCodeMode ReasonCodeMode { get; set; }
}
