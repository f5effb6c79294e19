using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Services.CartTypes.Models;

namespace CYNOTIA.Mgr.Services.CartTypes;

/// <summary>
/// UpdateAsync, which the shipped CartTypeService lacked: the same name rules as CreateAsync, with
/// the cart type's own id left out of the duplicate check. The compartment grid is not touched.
/// </summary>
public partial class CartTypeService
{
    public async Task<ErrorOr<Success>> UpdateAsync(UpdateCartType data)
    {
        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return Error.Validation("General.Validation", "Cart type name can't be blank.");
        }

        var cartType = await _db.CartTypes.FirstOrDefaultAsync(c => c.Id == data.Id).ConfigureAwait(false);
        if (cartType == null)
        {
            return Error.NotFound("General.NotFound", "Could not find cart type.");
        }

        if (await _db.CartTypes.AnyAsync(c => c.Name.ToUpper() == data.Name.ToUpper() && c.Id != data.Id).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "A cart type already exists with the same name.");
        }

        cartType.Name = data.Name;
        cartType.Description = data.Description;
        cartType.Purpose = data.Purpose;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }
}
