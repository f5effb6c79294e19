/*
 * Enum of inventory location types with explicit values, where no member is assigned one.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search.Enums;

public enum InvLocType
{
    Pick = 0,
    Ship = 2,
    Receive = 3,
    Reserve = 4,
    Hold = 5,
    BackStock = 6,
    Replenish = 7,
    Home = 8,
    Dedicated = 9,
    Empty = 10
}
