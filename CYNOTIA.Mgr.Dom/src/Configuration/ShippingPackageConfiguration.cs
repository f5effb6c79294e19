/*
 * Maps ShippingPackage. Weights and dimensions get a fixed decimal precision. Tags form a
 * many-to-many link through ShippingPackageTag. The template link is cleared when its template is
 * deleted. Packs point to the package without the package holding a collection of them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class ShippingPackageConfiguration : IEntityTypeConfiguration<ShippingPackage>
    {
        public void Configure(EntityTypeBuilder<ShippingPackage> builder)
        {
            // Precision 18 with scale 6 gives twelve digits before the point and six after.
            builder.Property(x => x.NetWeight)
                .HasPrecision(18, 6);

            builder.Property(x => x.TareWeight)
                .HasPrecision(18, 6);

            builder.Property(x => x.Length)
                .HasPrecision(18, 6);

            builder.Property(x => x.Width)
                .HasPrecision(18, 6);

            builder.Property(x => x.Height)
                .HasPrecision(18, 6);

            // ShippingPackageTag is the join entity, and its own configuration sets the cascades
            // and the unique package-tag index.
            builder.HasMany(x => x.Tags)
                .WithMany()
                .UsingEntity<ShippingPackageTag>();

            builder
                .HasOne(x => x.ShippingPackageTemplate)
                .WithMany()
                .HasForeignKey(x => x.ShippingPackageTemplateId)
                .OnDelete(DeleteBehavior.SetNull);

            // HasMany<Pack>() names no navigation on the package, and deleting a package changes
            // nothing on its packs.
            builder.HasMany<Pack>()
                .WithOne(p => p.ShippingPackage)
                .HasForeignKey(p => p.ShippingPackageId)
                .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
