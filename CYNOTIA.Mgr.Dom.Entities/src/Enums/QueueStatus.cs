/*
 * Obsolete queue states; Complete is pinned at 3, so no member has the value 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete("This is used for WMS Fusion only and will be going away after the app transition.")]
public enum QueueStatus
{
    Available,
    Assigned,
    Complete = 3
}
