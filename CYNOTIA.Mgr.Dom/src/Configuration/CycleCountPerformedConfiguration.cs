/*
 * Gives performed cycle counts a Uid alternate key, a non-unique index on Group, and a
 * self-reference where a count lists its related counts under ParentCount.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class CycleCountPerformedConfiguration : IEntityTypeConfiguration<CycleCountPerformed>
{
	public void Configure(EntityTypeBuilder<CycleCountPerformed> builder)
	{
		builder.HasAlternateKey(x => x.Uid);

		// 450 characters keeps Group within SQL Server's index key size for the index below.
		builder.Property(x => x.Group)
			.HasMaxLength(450);

		builder.HasIndex(x => new
		{
			Group = x.Group,
		})
		.IsClustered(false);

		builder.HasOne(x => x.ParentCount)
			.WithMany(y => y.RelatedCounts);
	}
}
