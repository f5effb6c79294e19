/*
 * Carries the editable fields of an existing cart type chosen by Id. It has no rows or columns,
 * and its strings start empty.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.CartTypes.Models;

public class UpdateCartType
{
    public UpdateCartType()
    {
        Name = string.Empty;
        Description = string.Empty;
    }

    public int Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public CartTypePurpose Purpose { get; set; }

}
