/*
 * Twelve bool flags for cycle-count behaviour in a user-group request, all false by default. An
 * instance is reached through the CycleCountSettings property of AddOrUpdateUserGroup.
 */
namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the cycle-count-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupCycleCountSettings
{
    public bool EnableCycleCountApp { get; set; }
    public bool EnableItemSpotCount { get; set; }
    public bool EnableLocationSpotCount { get; set; }
    public bool EnableRecount { get; set; }
    /// <summary>
    /// Stored independently of EnableRecount. Nothing here makes one depend on the other.
    /// </summary>
    public bool RequireDifferentUserForRecounts { get; set; }
    public bool EnableBlindCounts { get; set; }
    public bool WarnForMissingItems { get; set; }
    public bool RestrictCountsByArea { get; set; }
    public bool RestrictCountsByZone { get; set; }
    public bool RequireScanEach { get; set; }
    public bool AllowTapSelection { get; set; }
    public bool AllowLotSelection { get; set; }
}
