using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Sales order. Fixes Type to SalesOrder.
/// </summary>
public class SalesOrder : FulfillableOrder
{
    public SalesOrder()
    {
        Type = OrderType.SalesOrder;
    }

    // Other things that can be on an order...
    public string? SalesChannel { get; set; } // Where the order originated. Ecommerce vs other stuff
    public string? Brand { get; set; } // When there are orders from multiple sources, which do you want to ship under which "brand"?
    public string? GiftMessage { get; set; } // Some string that was provided by the person marking the order at the time of creation to be included as initial metainformation on shipments associated to the order
    /// <summary>
    /// Null when billing goes to the shipping address.
    /// </summary>
    public Guid? BillingAddressId { get; set; } // When the order is billed to an address that is personal and different from the shipping address provided we store that here.
    public ShippingAddress? BillingAddress { get; set; }
}
