/*
 * Ties each assembly consumption to the item it uses and the location it draws from; WithMany()
 * leaves ItemMaster and Location without a collection back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AssemblyConsumptionConfiguration : IEntityTypeConfiguration<AssemblyConsumption>
{
	public void Configure(EntityTypeBuilder<AssemblyConsumption> builder)
	{
		// Restrict blocks deleting an item master that consumptions still reference.
		builder.HasOne<ItemMaster>(x => x.ItemMaster)
			.WithMany()
			.HasForeignKey(x => x.ItemMasterId)
			.OnDelete(DeleteBehavior.Restrict);

		// NoAction leaves the source location link to the plain database constraint.
		builder.HasOne<Location>(x => x.SourceLocation)
			.WithMany()
			.HasForeignKey(x => x.SourceLocationId)
			.OnDelete(DeleteBehavior.NoAction);
	}
}
