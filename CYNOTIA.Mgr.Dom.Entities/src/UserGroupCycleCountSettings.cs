using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// All flags start false, so counting is off and unrestricted until set. The recount flags depend
/// on EnableRecount.
/// </summary>
public class UserGroupCycleCountSettings : BaseEntity
{
    /// <summary>
    /// Whether cyclecount is enabled for this group.
    /// </summary>
    public bool EnableCycleCountApp { get; set; }

    /// <summary>
    /// Allow cyclecount by spot locations.
    /// </summary>
    public bool EnableLocationSpotCount { get; set; }
    
    /// <summary>
    /// Whether to allow counting by items.
    /// </summary>
    public bool EnableItemSpotCount { get; set; }

    /// <summary>
    /// Allow cyclecount recounts.
    /// </summary>
    public bool EnableRecount { get; set; }

    /// <summary>
    /// Whether a different user must perform the recount.
    /// </summary>
    public bool RequireDifferentUserForRecounts { get; set; }

    /// <summary>
    /// Whether to keep user blind to counted quantity.
    /// </summary>
    public bool EnableBlindCounts { get; set; }

    /// <summary>
    /// Whether to warn the user if they are about to skip an item.
    /// </summary>
    public bool WarnForMissingItems { get; set; }

    /// <summary>
    /// Deprecated.
    /// </summary>
    [Obsolete]
    public bool RestrictCountsByArea { get; set; }

    /// <summary>
    /// Whether to only allow counting in the user's permitted zones.
    /// </summary>
    public bool RestrictCountsByZone { get; set; }

    /// <summary>
    /// Whether to require scanning item for each unit during cyclecount.
    /// </summary>
    public bool RequireScanEach { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for cyclecounts.
    /// </summary>
    public bool AllowTapSelection { get; set; }

    /// <summary>
    /// Whether to allow lot selection for cyclecounts.
    /// </summary>
    public bool AllowLotSelection { get; set; }
}
