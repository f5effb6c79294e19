/*
 * Contract to create carts, either full or as a stub from a label and optional cart type, then
 * update or delete them.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Carts
{
    public interface ICartService
    {
        Task<ErrorOr<int>> CreateAsync(Cart cart);
        Task<ErrorOr<int>> CreateStubAsync(string label, int? cartTypeId);
        Task<ErrorOr<Success>> UpdateAsync(Cart cart);
        Task<ErrorOr<Success>> DeleteAsync(int cartId);
    }
}
