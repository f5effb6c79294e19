/*
 * Links one shipping package to one tag by their ids, forming a join between packages and tags.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ShippingPackageTag : UniqueKeyedBaseEntity
{
    public Guid ShippingPackageId { get; set; }
    public ShippingPackage ShippingPackage { get; set; }
    public Guid TagId { get; set; }
    public Tag Tag { get; set; }

    public ShippingPackageTag()
    {
        ShippingPackage = null!;
        Tag = null!;
    }
}
