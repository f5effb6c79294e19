namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the home-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupHomeSettings
{
    /// <summary>
    /// Both flags default to false when the section is new.
    /// </summary>
    public bool EnableGeneralSearch { get; set; }
    public bool AllowClearCart { get; set; }
}
