/*
 * Maps routing facility-selection strategies, each identified by a required TypeKey of up to 200
 * characters that a nonclustered unique index keeps distinct; DisplayName has only a 200-character
 * cap.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
namespace CYNOTIA.Mgr.Dom.Configuration;

internal class FulfillmentRoutingFacilitySelectionStrategyConfiguration : IEntityTypeConfiguration<FulfillmentRoutingFacilitySelectionStrategy>
{
  public void Configure(EntityTypeBuilder<FulfillmentRoutingFacilitySelectionStrategy> builder)
  {
    builder.Property(x => x.TypeKey).HasMaxLength(200).IsRequired();
    builder.Property(x => x.DisplayName).HasMaxLength(200);
    builder.HasIndex(x => x.TypeKey).IsClustered(false).IsUnique();
  }
}
