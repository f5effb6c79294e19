using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Core.Models;

/// <summary>
/// Written for the create and update models (not shipped): the shipment details, packages and tags
/// that OrderFulfillmentCreateService and OrderFulfillmentUpdateService read.
/// </summary>
public abstract class AddOrUpdateOrderFulfillmentBase
{
    public AddOrUpdateShipmentDetails? ShipmentDetails { get; set; }
    public List<AddOrUpdateShippingPackage> ShippingPackages { get; set; } = [];
    public List<string> Tags { get; set; } = [];
}
