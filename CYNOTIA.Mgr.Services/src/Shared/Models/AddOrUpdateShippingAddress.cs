namespace CYNOTIA.Mgr.Services.Shared.Models;

/// <summary>
/// To or from address of a shipment; mirrors the stored ShippingAddress fields a caller can set.
/// </summary>
public class AddOrUpdateShippingAddress
{
    public string? Addressee { get; set; }
    public string? Company { get; set; }
    public string? Street1 { get; set; }
    public string? Street2 { get; set; }
    public string? Street3 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? PostalCode { get; set; }
    public string? Country { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public bool ResidentialAddress { get; set; }
}
