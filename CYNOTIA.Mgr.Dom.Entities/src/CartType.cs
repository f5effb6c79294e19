/*
 * Defines a kind of cart with a purpose, name, description and optional Rows and Cols counts. It
 * also lists the carts, compartments and order headers that reference it.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Deprecated in favor of the LPN implementation.
///     <br />
///     Will be removed in a future version.
/// </summary>
[Obsolete("Deprecated in favor of the LPN implementation. Will be removed in a future version.")]
public class CartType : LegacyEntity
{
    public CartType()
    {
        // Name and Description start empty and all three collections start empty, so only Rows and
        // Cols begin null.
        Name = string.Empty;
        Description = string.Empty;
        Carts = new HashSet<Cart>();
        CartCompartments = new HashSet<CartCompartment>();
        OrderHeaders = new HashSet<OrderHeader>();
    }

    public CartTypePurpose Purpose { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Rows and Cols are nullable independently; either can be set without the other.
    /// </summary>
    public int? Rows { get; set; }
    public int? Cols { get; set; }
    public ICollection<Cart> Carts { get; set; }
    public ICollection<CartCompartment> CartCompartments { get; set; }
    public ICollection<OrderHeader> OrderHeaders { get; set; }
}
