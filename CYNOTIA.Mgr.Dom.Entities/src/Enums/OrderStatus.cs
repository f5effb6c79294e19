namespace CYNOTIA.Mgr.Dom.Entities.Enums;

/// <summary>
/// Values match OrderFulfillmentStatus, from Available at 0 to OnHold at 3.
/// </summary>
public enum OrderStatus
{
    //RENAMED/KEPT AS LEGACY
    Available,
    InProgress, //each item can have a section in Potentially Back to InProcess/InProgress
    Complete,
    OnHold
}
