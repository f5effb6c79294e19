/*
 * Limits area names to 450 characters and makes them unique, so two areas cannot share a name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class LegacyAreaConfiguration : IEntityTypeConfiguration<Area>
{
  public void Configure(EntityTypeBuilder<Area> builder)
  {
    builder.Property(x => x.Name).HasMaxLength(450);
    builder.HasIndex(x => new
    {
      x.Name
    }).IsUnique().IsClustered(false);
  }
}
