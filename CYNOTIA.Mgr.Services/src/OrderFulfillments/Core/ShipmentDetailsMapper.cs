using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Core;

/// <summary>
/// Written for OrderFulfillmentCreateService and OrderFulfillmentUpdateService (not shipped): copies
/// the caller's shipment details and addresses onto a fulfillment. Existing details and addresses
/// (loaded by the caller) are changed in place; missing ones are added to the context.
/// </summary>
public static class ShipmentDetailsMapper
{
    /// <summary>
    /// Null details leave the fulfillment's details alone; a null address leaves that address alone.
    /// </summary>
    public static void Apply(OrderFulfillment fulfillment, AddOrUpdateShipmentDetails? data, ManagerContext db)
    {
        if (data is null)
        {
            return;
        }

        var details = fulfillment.ShipmentDetails;
        if (details is null)
        {
            details = new ShipmentDetails();
            db.ShipmentDetails.Add(details);
            fulfillment.ShipmentDetails = details;
        }

        details.ShipmentType = data.ShipmentType;
        details.ShipmentStatus = data.ShipmentStatus;
        details.ShippingCarrier = data.ShippingCarrier;
        details.ShippingService = data.ShippingService;
        details.ShipMethod = data.ShipMethod;
        details.SignatureRequired = data.SignatureRequired;
        details.RequireHazardousShipping = data.RequireHazardousShipping;
        details.TrackingNumber = data.TrackingNumber;
        details.BOLNumber = data.BOLNumber;
        details.ProNumber = data.ProNumber;
        details.StopNumber = data.StopNumber;
        details.ShippedUtc = data.ShippedUtc;
        details.TotalShippingCost = data.TotalShippingCost;
        details.ShippingNotes = data.ShippingNotes;

        if (data.ToAddress is not null)
        {
            details.ToAddress = ApplyAddress(details.ToAddress, data.ToAddress, db);
        }

        if (data.FromAddress is not null)
        {
            details.FromAddress = ApplyAddress(details.FromAddress, data.FromAddress, db);
        }
    }

    private static ShippingAddress ApplyAddress(ShippingAddress? address, AddOrUpdateShippingAddress data, ManagerContext db)
    {
        if (address is null)
        {
            address = new ShippingAddress();
            db.ShippingAddresses.Add(address);
        }

        address.Addressee = data.Addressee;
        address.Company = data.Company;
        address.Street1 = data.Street1;
        address.Street2 = data.Street2;
        address.Street3 = data.Street3;
        address.City = data.City;
        address.State = data.State;
        address.PostalCode = data.PostalCode;
        address.Country = data.Country;
        address.Phone = data.Phone;
        address.Email = data.Email;
        address.ResidentialAddress = data.ResidentialAddress;
        return address;
    }
}
