/*
 * Puts a unique nonclustered index on each picking process and cart pair, so a cart can be linked
 * to a given picking process only once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PickingProcessToCartConfiguration : IEntityTypeConfiguration<PickingProcessToCart>
{
    public void Configure(EntityTypeBuilder<PickingProcessToCart> builder)
    {
        builder.HasIndex(x => new { PickingProcessId = x.PickingProcessId, CartId = x.CartId }).IsUnique().IsClustered(false);
    }
}
