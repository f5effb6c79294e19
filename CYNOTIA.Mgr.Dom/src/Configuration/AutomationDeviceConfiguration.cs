/*
 * Stores conveyors and AMRs together in the AutomationDevices table, with the Type enum column
 * telling which subclass each row is loaded as.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AutomationDeviceConfiguration : IEntityTypeConfiguration<AutomationDevice>
{
	public void Configure(EntityTypeBuilder<AutomationDevice> builder)
	{
		// Any new AutomationDevice subclass needs its own HasValue entry, or it has no
		// discriminator value.
		builder
			.ToTable("AutomationDevices")
			.HasDiscriminator(x => x.Type)
			.HasValue<Conveyor>(AutomationDeviceType.Conveyor)
			.HasValue<Amr>(AutomationDeviceType.Amr);
	}
}
