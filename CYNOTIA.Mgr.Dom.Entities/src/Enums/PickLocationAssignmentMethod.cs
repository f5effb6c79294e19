/*
 * Pick location sources: Inventory 0, which is the default, and HomeLocation 1.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PickLocationAssignmentMethod
{
    Inventory,
    HomeLocation
}
