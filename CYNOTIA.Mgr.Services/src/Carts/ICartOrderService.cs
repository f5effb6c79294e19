/*
 * Contract for clearing a cart's contents, either wholly or only its order lines or PO receipts,
 * and for moving pick tickets between carts named by strings.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Carts.Models;

namespace CYNOTIA.Mgr.Services.Carts
{
    public interface ICartOrderService
    {
        Task<ErrorOr<ClearCartResult>> ClearAsync(int cartId);
        Task<ErrorOr<ClearCartResult>> ClearOrderLinesAsync(int cartId);
        Task<ErrorOr<ClearCartResult>> ClearPoReceiptsAsync(int cartId);
        Task<ErrorOr<MoveOrderToCartResult>> MovePickTicketToCartAsync(Guid pickTicketId, string? fromCart, string? toCart, bool confirmed);
        Task<ErrorOr<MoveOrderToCartResult>> MoveAllToCartAsync(string fromCart, string toCart, bool confirmed);
    }
}
