/*
 * Obsolete line states, from Available at 0 to Packed at 3.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete]
public enum OrderDetailStatus
{
    Available,
    InProcess,
    Complete,
    Packed
}
