/*
 * Count passes numbered implicitly: FirstCount 0, Recount 1, Accumulation 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum CycleCountType
{
    FirstCount,
    Recount,
    Accumulation,
}
