/*
 * Obsolete transition states; NotStarted is 0, and Cancelling comes last at 5.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete("Helper for order management transition, goes away after completion")]
public enum TransitionStatus
{
    NotStarted,
    InProgress,
    Live,
    RolledBack,
    Cancelled,
    Cancelling
}
