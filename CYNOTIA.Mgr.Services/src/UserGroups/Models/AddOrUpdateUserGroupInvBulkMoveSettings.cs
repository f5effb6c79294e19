using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the inventory bulk-move-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupInvBulkMoveSettings
{
    public bool EnableInvBulkMoveApp { get; set; }
    public bool RestrictBulkMoveByArea { get; set; }
    public bool RestrictBulkMoveByZone { get; set; }
    /// <summary>
    /// ReasonCodeMode is kept even when EnableReasonCodes is false; it starts as the enum's zero
    /// value.
    /// </summary>
    public bool EnableReasonCodes { get; set; }
    public ReasonCodeMode ReasonCodeMode { get; set; }
}
