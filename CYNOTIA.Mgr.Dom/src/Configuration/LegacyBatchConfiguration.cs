/*
 * Caps batch names at 450 characters and indexes them under the name Batches_Name, and because the
 * index is not unique, names may repeat.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class LegacyBatchConfiguration : IEntityTypeConfiguration<Batch>
{
  public void Configure(EntityTypeBuilder<Batch> builder)
  {
    builder.Property(x => x.Name).HasMaxLength(450);
    builder.HasIndex(x => new
      {
        x.Name
      })
      .HasDatabaseName("Batches_Name")
      .IsClustered(false);
  }
}
