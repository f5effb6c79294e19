/*
 * Maps routing processes, requiring a name of at most 200 characters that a nonclustered unique
 * index keeps distinct, so saving a duplicate name fails.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
namespace CYNOTIA.Mgr.Dom.Configuration;

internal class FulfillmentRoutingProcessConfiguration : IEntityTypeConfiguration<FulfillmentRoutingProcess>
{
  public void Configure(EntityTypeBuilder<FulfillmentRoutingProcess> builder)
  {
    builder.Property(x => x.Name).HasMaxLength(200).IsRequired();
    builder.HasIndex(x => x.Name).IsClustered(false).IsUnique();
  }
}
