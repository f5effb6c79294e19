/*
 * Stores every WorkQueueTask subtype in one WorkQueueTasks table. The Type column tells
 * cycle-count tasks from replenishment tasks when rows are read back, and a non-clustered index
 * covers Group.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class WorkQueueTaskConfiguration : IEntityTypeConfiguration<WorkQueueTask>
{
    public void Configure(EntityTypeBuilder<WorkQueueTask> builder)
    {
        builder.ToTable("WorkQueueTasks")
            .HasDiscriminator(x => x.Type)
            .HasValue<CycleCountTask>(WorkQueueTaskType.CycleCount)
            .HasValue<ReplenishmentTask>(WorkQueueTaskType.Replenishment);

        // 450 characters keeps the column within SQL Server's 900-byte index key limit, which the
        // index on the next line needs.
        builder.Property(x => x.Group).HasMaxLength(450);
        builder.HasIndex(x => new { x.Group }).IsClustered(false);
    }
}
