/*
 * Gives ShippingPackageTemplate's weight and its three dimensions the same decimal(18,6) precision
 * used on ShippingPackage.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class ShippingPackageTemplateConfiguration : IEntityTypeConfiguration<ShippingPackageTemplate>
    {
        public void Configure(EntityTypeBuilder<ShippingPackageTemplate> builder)
        {
            // With scale 6, values up to 999,999,999,999.999999 fit.
            builder.Property(x => x.PackageWeight).HasPrecision(18, 6);
            builder.Property(x => x.Length).HasPrecision(18, 6);
            builder.Property(x => x.Width).HasPrecision(18, 6);
            builder.Property(x => x.Height).HasPrecision(18, 6);
        }
    }
}
