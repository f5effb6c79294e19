/*
 * Maps the per-item pricing row: Uid becomes an alternate key, and every cost, price and discount
 * column is stored as decimal(18,6).
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ItemMasterPricingInfoConfiguration : IEntityTypeConfiguration<ItemMasterPricingInfo>
{
  public void Configure(EntityTypeBuilder<ItemMasterPricingInfo> builder)
  {

    builder.HasAlternateKey(x => x.Uid);

    builder.Property(x => x.BaseCost).HasPrecision(18, 6);
    builder.Property(x => x.MaterialCost).HasPrecision(18, 6);
    builder.Property(x => x.LaborCost).HasPrecision(18, 6);
    builder.Property(x => x.OverheadCost).HasPrecision(18, 6);
    builder.Property(x => x.WholesalePrice).HasPrecision(18, 6);
    builder.Property(x => x.RetailPrice).HasPrecision(18, 6);
    builder.Property(x => x.Msrp).HasPrecision(18, 6);
    // Discount percents use the same 18,6 type as the money columns, so 12.345678 fits but a
    // seventh decimal place does not.
    builder.Property(x => x.BulkDiscountPercent).HasPrecision(18, 6);
    builder.Property(x => x.SeasonalDiscountPercent).HasPrecision(18, 6);

  }
}
