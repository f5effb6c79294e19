/*
 * Tells item order lines and custom order lines apart by OrderLineKind, and caps both colour
 * fields at seven characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class OrderLineConfiguration : IEntityTypeConfiguration<OrderLine>
{
    public void Configure(EntityTypeBuilder<OrderLine> builder)
    {
        // Both subtypes share one table, and the OrderLineKind value of each row decides which
        // class EF creates for it.
        builder.HasDiscriminator(x => x.OrderLineKind)
            .HasValue<ItemOrderLine>(OrderLineKind.Item)
            .HasValue<CustomOrderLine>(OrderLineKind.Custom);
        builder.Property(x => x.BgColor).HasMaxLength(7);
        builder.Property(x => x.FgColor).HasMaxLength(7);
    }
}
