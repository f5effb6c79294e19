/*
 * Relates each ShippingPackageItem to its consolidation line and to its package, and each of those
 * keeps a ShippingPackageItems collection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class ShippingPackageItemConfiguration : IEntityTypeConfiguration<ShippingPackageItem>
    {
        public void Configure(EntityTypeBuilder<ShippingPackageItem> builder)
        {
            // No foreign key property is named, so EF Core picks it by convention. Deleting the
            // line changes nothing on its items.
            builder.HasOne(x => x.FulfillableConsolidationLine)
                .WithMany(y => y.ShippingPackageItems)
                .OnDelete(DeleteBehavior.NoAction);

            // No delete behavior is set, so the convention default applies.
            builder.HasOne(x => x.ShippingPackage)
                    .WithMany(y => y.ShippingPackageItems);
        }
    }
}
