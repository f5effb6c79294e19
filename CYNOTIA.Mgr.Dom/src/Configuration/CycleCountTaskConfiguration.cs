/*
 * Links each cycle count task to its parent count, which lists the task in OpenTasks; the foreign
 * key is left to EF's naming convention.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class CycleCountTaskConfiguration : IEntityTypeConfiguration<CycleCountTask>
{
	public void Configure(EntityTypeBuilder<CycleCountTask> builder)
	{
		builder.HasOne(x => x.ParentCount)
			.WithMany(y => y.OpenTasks);
	}
}
