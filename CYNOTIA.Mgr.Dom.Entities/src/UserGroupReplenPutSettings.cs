using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Replen put settings mirror replen pick. Its comment links RequestPutToHomeLocation to choosing a
/// location other than the seized one.
/// </summary>
public class UserGroupReplenPutSettings : BaseEntity
{
    /// <summary>
    /// Whether replen put is enabled for this group.
    /// </summary>
    public bool EnableReplenPutApp { get; set; }

    /// <summary>
    /// Deprecated.
    /// </summary>
    [Obsolete]
    public bool RestrictReplenPutByArea { get; set; }

    /// <summary>
    /// Whether to only allow replen put in the user's permitted zones.
    /// </summary>
    public bool RestrictReplenPutByZone { get; set; }

    /// <summary>
    /// Whether to allow users to choose a destination location other than the seized location.
    /// </summary>
    public bool RequestPutToHomeLocation { get; set; }

    /// <summary>
    /// Whether to require scanning item for each unit when replenishing an inventory item.
    /// </summary>
    public bool RequireScanEach { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for replen locations and scanning items without scanning.
    /// </summary>
    public bool AllowTapSelection { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for LOTs during replen put.
    /// </summary>
    public bool AllowLotSelection { get; set; }
}
