/*
 * Line kinds: Item 0, which is the default, and Custom 1.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum OrderLineKind
{
    Item,
    Custom
}
