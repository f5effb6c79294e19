using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Pull settings. The tap and lot comments mention picks, but these flags sit on the pull screen.
/// </summary>
public class UserGroupInvPullSettings : BaseEntity
{
    /// <summary>
    /// Whether inventory pull is enabled for this group.
    /// </summary>
    public bool EnableInvPullApp { get; set; }

    /// <summary>
    /// Deprecated.
    /// </summary>
    [Obsolete]
    public bool RestrictPullByArea { get; set; }

    /// <summary>
    /// Whether to only allow inventory pull in the user's permitted zones.
    /// </summary>
    public bool RestrictPullByZone { get; set; }

    /// <summary>
    /// Whether to require inventory quantity to be scanned.
    /// </summary>
    public bool RequireItemQtyScan { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for picks.
    /// </summary>
    public bool AllowTapSelection { get; set; }

    /// <summary>
    /// Whether to allow lot selection for picks.
    /// </summary>
    public bool AllowLotSelection { get; set; }

    /// <summary>
    /// Whether to require reasons for inventory pulls.
    /// </summary>
    public bool EnableReasonCodes { get; set; }

    /// <summary>
    /// Which Mode to determine where reason codes will be used.
    /// </summary>
    public ReasonCodeMode ReasonCodeMode { get; set; }
}
