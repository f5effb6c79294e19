/*
 * Shipping packages for a packing session, plus whether packing is complete.
 */
namespace CYNOTIA.Mgr.Services.Packing.Models;

public class PackingShippingPackagesResponse()
{
    public bool IsPackedComplete { get; set; }

    public List<PackingShippingPackage> ShippingPackages { get; set; } = [];
}
