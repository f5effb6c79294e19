/*
 * Pick-ticket location kinds, with the same names and numbers as InvLocType, including the unused
 * 1.
 */
namespace CYNOTIA.Mgr.Services.Shared.Enums
{
    public enum PickTicketLocationType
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
}
