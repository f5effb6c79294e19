/*
 * Obsolete cart contract that clears a cart by int id and moves one order, or every order, between
 * carts named by string, with each move taking a confirmed flag.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Carts.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete("Use ICartOrderService instead. This interface will be removed after all clients are migrated to the new order management functionality.")]
public interface IOldOrderMgmtCartOrderService
{
    Task<ErrorOr<Success>> ClearAsync(int cartId);
    Task<ErrorOr<MoveOrderToCartResult>> MoveOrderToCartAsync(int orderId, string fromCart, string toCart, bool confirmed);
    Task<ErrorOr<MoveOrderToCartResult>> MoveAllOrdersOnCartToCartAsync(string fromCart, string toCart, bool confirmed);
}
