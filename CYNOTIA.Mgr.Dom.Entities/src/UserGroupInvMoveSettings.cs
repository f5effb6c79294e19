using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Move settings repeat the pull and put layout. The area flag is obsolete, so use the zone flag
/// instead.
/// </summary>
public class UserGroupInvMoveSettings : BaseEntity
{
    /// <summary>
    /// Whether inventory move is enabled for this group.
    /// </summary>
    public bool EnableInvMoveApp { get; set; }

    /// <summary>
    /// Deprecated.
    /// </summary>
    [Obsolete]
    public bool RestrictMoveByArea { get; set; }

    /// <summary>
    /// Whether to only allow inventory move in the user's permitted zones.
    /// </summary>
    public bool RestrictMoveByZone { get; set; }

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
    /// Whether to require reasons for inventory moves.
    /// </summary>
    public bool EnableReasonCodes { get; set; }

    /// <summary>
    /// Which Mode to determine where reason codes will be used.
    /// </summary>
    public ReasonCodeMode ReasonCodeMode { get; set; }
}
