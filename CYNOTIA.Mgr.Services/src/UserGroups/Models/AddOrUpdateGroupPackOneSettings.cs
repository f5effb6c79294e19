/*
 * Holds ten on/off flags for the PackOne part of a user-group add or update request. The
 * AddOrUpdateUserGroup constructor creates a default instance of it for each request.
 */
namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for PackOne-specific settings within the Add/Update UserGroup command.
/// </summary>
public class AddOrUpdateGroupPackOneSettings
{
    /// <summary>
    /// Every flag is a plain bool, so an instance that no one assigns to keeps all ten false.
    /// </summary>
    public bool EnablePackOneApp { get; set; }
    public bool ForceShowOrderNotes { get; set; }
    public bool RequireBoxTypeSelection { get; set; }
    public bool AllowTapSelection { get; set; }
    public bool AllowShortPacking { get; set; }
    public bool AllowOrderUnpacking { get; set; }
    public bool AllowBatchRemoval { get; set; }
    public bool RequireLot { get; set; }
    public bool RequireSerial { get; set; }
    public bool EnableAutoPrint { get; set; }
}
