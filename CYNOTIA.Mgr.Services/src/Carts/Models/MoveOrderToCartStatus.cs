/*
 * Outcome of a cart move: either completed or awaiting explicit confirmation.
 */
namespace CYNOTIA.Mgr.Services.Carts.Models
{
    public enum MoveOrderToCartStatus
    {
        Moved = 0,
        ConfirmationRequired = 1,
    }
}
