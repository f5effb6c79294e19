/*
 * Gives item metadata rows a Uid alternate key, which EF Core makes unique and usable as a
 * foreign-key target.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ItemMetadataConfiguration : IEntityTypeConfiguration<ItemMetadata>
{
  public void Configure(EntityTypeBuilder<ItemMetadata> builder)
  {

    builder.HasAlternateKey(x => x.Uid);

  }
}
