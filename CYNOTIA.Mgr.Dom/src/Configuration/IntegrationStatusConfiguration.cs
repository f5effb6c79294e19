/*
 * Keeps integration status names to at most 160 characters and unique across all rows through a
 * nonclustered unique index on Name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
namespace CYNOTIA.Mgr.Dom.Configuration;

internal class IntegrationStatusConfiguration : IEntityTypeConfiguration<IntegrationStatus>
{
  public void Configure(EntityTypeBuilder<IntegrationStatus> builder)
  {
    builder.Property(x => x.Name).HasMaxLength(160);
    builder.HasIndex(x => new { x.Name }).IsClustered(false).IsUnique();
  }
}
