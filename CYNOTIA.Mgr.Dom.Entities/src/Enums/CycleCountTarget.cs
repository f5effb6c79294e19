/*
 * What a cycle count covers: Location 0, Item 1, Group 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum CycleCountTarget
{
    Location,
    Item,
    Group,
}
