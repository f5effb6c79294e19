/*
 * Ties each assembly production to the item it makes and the location it puts stock into;
 * WithMany() gives neither target a collection back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AssemblyProductionConfiguration : IEntityTypeConfiguration<AssemblyProduction>
{
	public void Configure(EntityTypeBuilder<AssemblyProduction> builder)
	{
		// Restrict blocks deleting an item master that productions still reference.
		builder.HasOne<ItemMaster>(x => x.ItemMaster)
			.WithMany()
			.HasForeignKey(x => x.ItemMasterId)
			.OnDelete(DeleteBehavior.Restrict);

		// NoAction leaves the destination link to the plain database constraint.
		builder.HasOne<Location>(x => x.DestinationLocation)
			.WithMany()
			.HasForeignKey(x => x.DestinationLocationId)
			.OnDelete(DeleteBehavior.NoAction);
	}
}
