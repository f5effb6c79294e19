namespace CYNOTIA.Mgr.Dom.Entities.Enums;

/// <summary>
/// Helper - GOES AWAY
/// </summary>
public enum TabletAppType
{
    /// <summary>
    /// WmsFusion is zero, so an unset app type is WmsFusion.
    /// </summary>
    WmsFusion,

    //current
    CynotiaFulfillment
}
