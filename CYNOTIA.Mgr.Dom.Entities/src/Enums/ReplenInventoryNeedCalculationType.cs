/*
 * Need calculation scopes: Area 0, Zone 1, HomeLocation 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ReplenInventoryNeedCalculationType
{
    //available . . . minus allocated
    Area,
    Zone,
    HomeLocation
}
