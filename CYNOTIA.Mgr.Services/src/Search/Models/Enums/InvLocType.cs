/*
 * Inventory location kinds with fixed numbers; 1 is skipped between Pick and Ship.
 */
namespace CYNOTIA.Mgr.Services.Search.Models.Enums;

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
    Empty = 10,
}
