/*
 * Configures the one-to-many link from an assembly consolidation line to its consumption rows,
 * joined through AssemblyConsolidationLineId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AssemblyConsolidationLineConfiguration : IEntityTypeConfiguration<AssemblyConsolidationLine>
{
	public void Configure(EntityTypeBuilder<AssemblyConsolidationLine> builder)
	{
		// With NoAction the database constraint does no cascade, so a line cannot be deleted there
		// while consumption rows still reference it.
		builder.HasMany(x => x.Consumptions)
			.WithOne(x => x.AssemblyConsolidationLine)
			.HasForeignKey(x => x.AssemblyConsolidationLineId)
			.OnDelete(DeleteBehavior.NoAction);
	}
}
