/*
 * PO header states, from Available at 0 to Complete at 3.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PoHeaderStatus
{
    Available,
    InProcess,
    Received,
    Complete
}
