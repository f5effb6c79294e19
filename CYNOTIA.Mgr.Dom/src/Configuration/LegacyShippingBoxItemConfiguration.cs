/*
 * Links each ShippingBoxItem to an OrderDetail and a ShippingBox.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

[Obsolete]
internal class LegacyShippingBoxItemConfiguration : IEntityTypeConfiguration<ShippingBoxItem>
{
    public void Configure(EntityTypeBuilder<ShippingBoxItem> builder)
    {
        // With NoAction, deletes do not cascade from OrderDetail. An OrderDetail still referenced
        // by box items cannot be deleted until those items are gone.
        builder.HasOne(x => x.OrderDetail).WithMany(y => y.ShippingBoxItems).OnDelete(DeleteBehavior.NoAction);
        builder.HasOne(x => x.ShippingBox).WithMany(y => y.ShippingBoxItems);
    }
}
