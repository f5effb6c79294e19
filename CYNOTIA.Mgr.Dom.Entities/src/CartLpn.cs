/*
 * An LPN whose constructor fixes its Type to Cart.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class CartLpn : Lpn
{
    public CartLpn() => Type = LpnType.Cart;
}
