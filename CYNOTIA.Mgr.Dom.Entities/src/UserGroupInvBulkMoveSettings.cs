using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Bulk move settings. ReasonCodeMode decides where reason codes apply when EnableReasonCodes is
/// set; the enum defaults to its zero value.
/// </summary>
public class UserGroupInvBulkMoveSettings : BaseEntity
{
    /// <summary>
    /// Whether inventory bulk move is enabled for this group.
    /// </summary>
    public bool EnableInvBulkMoveApp { get; set; }

    /// <summary>
    /// Deprecated.
    /// </summary>
    [Obsolete]
    public bool RestrictBulkMoveByArea { get; set; }

    /// <summary>
    /// Whether to only allow inventory bulk move in the user's permitted zones.
    /// </summary>
    public bool RestrictBulkMoveByZone { get; set; }

    /// <summary>
    /// Whether to require reasons for inventory bulk moves.
    /// </summary>
    public bool EnableReasonCodes { get; set; }

    /// <summary>
    /// Which Mode to determine where reason codes will be used.
    /// </summary>
    public ReasonCodeMode ReasonCodeMode { get; set; }
}
