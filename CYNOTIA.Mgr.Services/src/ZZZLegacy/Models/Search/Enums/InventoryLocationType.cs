namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search.Enums;

/// <summary>
/// Legacy general-search location type: the values of Dom LocationType (the service casts
/// Location.LocType into it) plus Home and Preferred, numbered like InvLocType (Preferred takes
/// Dedicated's 9).
/// </summary>
public enum InventoryLocationType
{
    Pick = 0,
    Ship = 2,
    Receive = 3,
    Reserve = 4,
    Hold = 5,
    BackStock = 6,
    Replenish = 7,
    Home = 8,
    Preferred = 9
}
