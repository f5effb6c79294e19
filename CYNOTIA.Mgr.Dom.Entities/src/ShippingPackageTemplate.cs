/*
 * Defines a reusable package type: a name, a code, a kind, dimensions, a package weight and an
 * optional UPC. Sequence and IsDefault are plain values, and nothing here ensures that only one
 * template is the default.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ShippingPackageTemplate : UniqueKeyedBaseEntity
{
    public string Name { get; set; }
    public string PackageCode { get; set; }
    public ShippingPackageType ShippingPackageType { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public decimal PackageWeight { get; set; }
    public string? Upc { get; set; }
    public int Sequence { get; set; }
    public bool IsDefault { get; set; }

    public ShippingPackageTemplate()
    {
        Name = string.Empty;
        PackageCode = string.Empty;
    }
}
