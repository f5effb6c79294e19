using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Put settings mirror pull settings flag for flag. Keep the two in step when adding a field.
/// </summary>
public class UserGroupInvPutSettings : BaseEntity
{
    /// <summary>
    /// Whether inventory put is enabled for this group.
    /// </summary>
    public bool EnableInvPutApp { get; set; }

    /// <summary>
    /// Deprecated.
    /// </summary>
    [Obsolete]
    public bool RestrictPutByArea { get; set; }

    /// <summary>
    /// Whether to only allow inventory put in the user's permitted zones.
    /// </summary>
    public bool RestrictPutByZone { get; set; }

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
    /// Whether to require reasons for inventory puts.
    /// </summary>
    public bool EnableReasonCodes { get; set; }

    /// <summary>
    /// Which Mode to determine where reason codes will be used.
    /// </summary>
    public ReasonCodeMode ReasonCodeMode { get; set; }
}
