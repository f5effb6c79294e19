/*
 * Gives devices a Uid alternate key, a 100-character Name with a non-unique index named
 * Devices_Name, and an optional print station link.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class DeviceConfiguration : IEntityTypeConfiguration<Device>
{
	public void Configure(EntityTypeBuilder<Device> builder)
	{
		builder.HasAlternateKey(x => x.Uid);

		builder.Property(x => x.Name)
			.HasMaxLength(100);

		builder.HasIndex(x => new
			{
				Name = x.Name,
			})
			.HasDatabaseName("Devices_Name")
			.IsClustered(false);

		// SetNull clears NewPrintStationId on its devices when a print station is deleted, instead
		// of deleting them.
		builder.HasOne(x => x.NewPrintStation)
			.WithMany(x => x.Devices)
			.HasForeignKey(x => x.NewPrintStationId)
			.OnDelete(DeleteBehavior.SetNull);
	}
}
