/*
 * Pick display orderings; PickSequence is 0 and the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PickDisplayMethod
{
    PickSequence,
    PrioritySequence
}
