/*
 * Older order states, numbered implicitly from Available at 0 to Error at 4.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LegacyOrderStatus
{
    Available,
    InProcess,
    Complete,
    Hold,
    Error
}
