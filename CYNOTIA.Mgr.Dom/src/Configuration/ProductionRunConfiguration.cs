/*
 * Maps production runs with a unique run number, capped at 450 characters so it can be indexed. A
 * run's facility cannot be deleted while runs use it, and its lines belong to their run.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ProductionRunConfiguration : IEntityTypeConfiguration<ProductionRun>
{
    public void Configure(EntityTypeBuilder<ProductionRun> builder)
    {
        builder.Property(x => x.ProductionRunNumber).HasMaxLength(450);
        builder.HasIndex(x => x.ProductionRunNumber).IsClustered(false).IsUnique(true);

        builder.HasOne<Facility>(x => x.Facility)
            .WithMany()
            .HasForeignKey(x => x.FacilityId)
            .OnDelete(DeleteBehavior.Restrict);

        // Cascade deletes a run's lines in the database along with the run, unlike the NoAction
        // links used for consolidations.
        builder.HasMany<ProductionRunLine>(x => x.Lines)
            .WithOne(x => x.ProductionRun)
            .HasForeignKey(x => x.ProductionRunId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
