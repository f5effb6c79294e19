using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the inventory pull-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupInvPullSettings
{
    public bool EnableInvPullApp { get; set; }
    public bool RestrictPullByArea { get; set; }
    public bool RestrictPullByZone { get; set; }
    public bool RequireItemQtyScan { get; set; }
    public bool AllowTapSelection { get; set; }
    public bool AllowLotSelection { get; set; }
    /// <summary>
    /// Reason-code mode is a non-nullable enum, so an omitted value becomes the enum's zero member
    /// rather than null.
    /// </summary>
    public bool EnableReasonCodes { get; set; }
    public ReasonCodeMode ReasonCodeMode { get; set; }
}
