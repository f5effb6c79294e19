/*
 * Sets up the one-to-one link between ShipmentDetails and ShippingLabel.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class ShipmentDetailsConfiguration : IEntityTypeConfiguration<ShipmentDetails>
    {
        public void Configure(EntityTypeBuilder<ShipmentDetails> builder)
        {
            // The generic HasForeignKey<ShippingLabel> puts ShipmentDetailsId on the label, which
            // makes the label the dependent side.
            builder.HasOne(x => x.ShippingLabel)
                .WithOne(x => x.ShipmentDetails)
                .HasForeignKey<ShippingLabel>(x => x.ShipmentDetailsId);
        }
    }
}
