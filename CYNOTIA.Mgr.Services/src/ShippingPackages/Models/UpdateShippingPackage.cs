namespace CYNOTIA.Mgr.Services.ShippingPackages.Models;

/// <summary>
/// Full update of a shipping package: every field is written. A null Tags list leaves the tags as
/// they are; any other list replaces them.
/// </summary>
public class UpdateShippingPackage
{
    public string? Label { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public decimal NetWeight { get; set; }
    public decimal TareWeight { get; set; }
    public string? TrackingNumber { get; set; }
    public List<string>? Tags { get; set; }
}
