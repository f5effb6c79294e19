using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Replen pick settings. All flags default to false, which leaves the screen off.
/// </summary>
public class UserGroupReplenPickSettings : BaseEntity
{
    /// <summary>
    /// Whether replen pick is enabled for this group.
    /// </summary>
    public bool EnableReplenPickApp { get; set; }

    /// <summary>
    /// Deprecated.
    /// </summary>
    [Obsolete]
    public bool RestrictReplenPickByArea { get; set; }

    /// <summary>
    /// Whether to only allow replen pick in the user's permitted zones.
    /// </summary>
    public bool RestrictReplenPickByZone { get; set; }

    /// <summary>
    /// Whether to require scanning location for replen pick location confirmation.
    /// </summary>
    public bool RequireLocationScan { get; set; }

    /// <summary>
    /// Whether to require scanning item for each unit when replenishing an inventory item.
    /// </summary>
    public bool RequireScanEach { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for replen pick locations and scanning items without scanning.
    /// </summary>
    public bool AllowTapSelection { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for LOTs during replen pick.
    /// </summary>
    public bool AllowLotSelection { get; set; }
}
