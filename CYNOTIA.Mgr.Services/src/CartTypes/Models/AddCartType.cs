/*
 * Carries the input for creating a cart type. Name and Description start as empty strings, and
 * Rows and Columns start at 0, which CreateAsync rejects.
 */
using System.ComponentModel.DataAnnotations;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.CartTypes.Models;

public class AddCartType
{
    public AddCartType()
    {
        Name = string.Empty;
        Description = string.Empty;
    }

    public string Name { get; set; }

    public string Description { get; set; }

    public CartTypePurpose Purpose { get; set; }

    public int Rows { get; set; }
    public int Columns { get; set; }

}
