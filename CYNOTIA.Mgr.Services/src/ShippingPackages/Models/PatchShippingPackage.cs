namespace CYNOTIA.Mgr.Services.ShippingPackages.Models;

/// <summary>
/// Only the fields named in providedFields and allowed by ShippingPackagePatchConfiguration are
/// applied; Weight writes the package's NetWeight.
/// </summary>
public class PatchShippingPackage
{
    public string? Label { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public string? Device { get; set; }
    public string? User { get; set; }
    public decimal Weight { get; set; }
    public string? WeightUnit { get; set; }
    public string? TrackingNumber { get; set; }
}
