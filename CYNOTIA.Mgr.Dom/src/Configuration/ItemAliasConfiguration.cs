/*
 * Maps item aliases with Uid as an alternate key and a Value of up to 450 characters that a unique
 * index keeps distinct across all aliases, so saving a repeated value fails.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ItemAliasConfiguration : IEntityTypeConfiguration<ItemAlias>
{
  public void Configure(EntityTypeBuilder<ItemAlias> builder)
  {
    builder.HasAlternateKey(x => x.Uid);
    builder.Property(x => x.Value).HasMaxLength(450);

    builder.HasIndex(x => new { x.Value }).IsClustered(false).IsUnique();
  }
}
