/*
 * Pairs each Amr with at most one current task and each task with at most one Amr, keeping the key
 * on the Amr side as CurrentTaskId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

public class AmrConfiguration : IEntityTypeConfiguration<Amr>
{
    public void Configure(EntityTypeBuilder<Amr> builder)
    {
        builder.HasOne(x => x.CurrentTask)
            .WithOne(y => y.CurrentAmr)
            .HasForeignKey<Amr>(x => x.CurrentTaskId);
    }
}
