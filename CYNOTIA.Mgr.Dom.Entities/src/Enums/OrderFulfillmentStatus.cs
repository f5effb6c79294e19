namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum OrderFulfillmentStatus
{
    /// <summary>
    /// Same values as OrderStatus and PickTicketStatus: Available 0 to OnHold 3.
    /// </summary>
    Available,
    InProgress, //each item can have a section in Potentially Back to InProcess/InProgress
    Complete,
    OnHold
}
