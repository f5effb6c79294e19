using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ShippingPackageTemplates.Models;

/// <summary>
/// Only the fields named in providedFields and allowed by ShippingPackageTemplatePatchConfiguration
/// are applied.
/// </summary>
public class PatchShippingPackageTemplate
{
    public string Name { get; set; } = string.Empty;
    public string PackageCode { get; set; } = string.Empty;
    public ShippingPackageType ShippingPackageType { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public decimal PackageWeight { get; set; }
    public string? Upc { get; set; }
    public int Sequence { get; set; }
    public bool IsDefault { get; set; }
}
