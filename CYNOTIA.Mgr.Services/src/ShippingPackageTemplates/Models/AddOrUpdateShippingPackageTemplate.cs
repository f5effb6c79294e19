using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ShippingPackageTemplates.Models;

/// <summary>
/// The fields of a shipping package template, used by both create and update.
/// </summary>
public class AddOrUpdateShippingPackageTemplate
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
