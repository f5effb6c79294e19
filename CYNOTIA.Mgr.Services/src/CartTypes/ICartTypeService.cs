using ErrorOr;
using CYNOTIA.Mgr.Services.CartTypes.Models;

namespace CYNOTIA.Mgr.Services.CartTypes
{
    /// <summary>
    /// Deletion only applies to cart types that no cart references.
    /// </summary>
    public interface ICartTypeService
    {
        /// <summary>
        /// Creates a new cart type.
        /// </summary>
        /// <param name="data">The cart type to create.</param>
        /// <returns>The ID of the created cart type.</returns>
        Task<ErrorOr<int>> CreateAsync(AddCartType data);

        /// <summary>
        /// Updates an existing cart type.
        /// </summary>
        /// <param name="data">The cart type to update.</param>
        Task<ErrorOr<Success>> UpdateAsync(UpdateCartType data);

        /// <summary>
        /// Deletes a cart type that is not referenced by a cart.
        /// </summary>
        /// <param name="cartTypeId">The cart type ID to delete.</param>
        Task<ErrorOr<Success>> DeleteAsync(int cartTypeId);
    }
}
