/*
 * Configures the join row behind ShippingPackage.Tags. Each row links one package to one tag, and
 * it is deleted when either of them is deleted. A given package-tag pair may appear only once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class ShippingPackageTagConfiguration : IEntityTypeConfiguration<ShippingPackageTag>
    {
        public void Configure(EntityTypeBuilder<ShippingPackageTag> builder)
        {
            builder
                .HasOne(x => x.ShippingPackage)
                .WithMany()
                .HasForeignKey(x => x.ShippingPackageId)
                .OnDelete(DeleteBehavior.Cascade);

            builder
                .HasOne(x => x.Tag)
                .WithMany()
                .HasForeignKey(x => x.TagId)
                .OnDelete(DeleteBehavior.Cascade);

            // The unique index rejects a second row that links the same tag to the same package.
            builder.
                HasIndex(x => new { x.ShippingPackageId, x.TagId })
                .IsUnique()
                .IsClustered(false);
        }
    }
}
