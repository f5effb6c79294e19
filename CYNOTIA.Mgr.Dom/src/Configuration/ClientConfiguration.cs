/*
 * Makes Uid an alternate key that foreign keys may target, and caps Prefix at 10 characters with a
 * unique index so no two clients share one.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ClientConfiguration : IEntityTypeConfiguration<Client>
{
	public void Configure(EntityTypeBuilder<Client> builder)
	{
		builder.HasAlternateKey(x => x.Uid);

		builder.Property(x => x.Prefix)
			.HasMaxLength(10);

		builder.HasIndex(x => new { Prefix = x.Prefix })
			.IsUnique()
			.IsClustered(false);
	}
}
