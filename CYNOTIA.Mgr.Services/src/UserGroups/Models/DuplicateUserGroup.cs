/*
 * Names an existing user group by ExistingId and supplies the new name and updating user for its
 * copy.
 */
namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for UserGroup duplication.
/// </summary>
public class DuplicateUserGroup
{
    public DuplicateUserGroup()
    {
        NewName = string.Empty;
        // Starts empty, unlike AddOrUpdateUserGroup, which defaults UpdatedBy to SYSTEM.
        UpdatedBy = string.Empty;
    }

    public int ExistingId { get; set; }
    public string NewName { get; set; }
    public string UpdatedBy { get; set; }
}
