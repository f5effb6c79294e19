namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PickTicketBatchStatus
{
    /// <summary>
    /// Values match OrderStatus, from Available at 0 to OnHold at 3.
    /// </summary>
    Available,
    InProgress, //each item can have a section in Potentially Back to InProcess/InProgress
    Complete,
    OnHold
}
