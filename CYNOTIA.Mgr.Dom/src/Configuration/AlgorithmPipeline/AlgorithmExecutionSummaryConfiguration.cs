using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline;

namespace CYNOTIA.Mgr.Dom.Configuration.AlgorithmPipeline;

/// <summary>
/// EF Core configuration for the AlgorithmExecutionSummary entity.
/// Configures primary key, required properties, enum conversion,
/// indexes, and foreign key relationships.
/// </summary>
internal class AlgorithmExecutionSummaryConfiguration
    : IEntityTypeConfiguration<AlgorithmExecutionSummary>
{
    /// <summary>
    /// Configures entity properties, indexes, and relationships.
    /// </summary>
    /// <param name="builder">The entity type builder.</param>
    public void Configure(EntityTypeBuilder<AlgorithmExecutionSummary> builder)
    {
        builder.HasKey(x => x.Id);

        builder.Property(x => x.SelectedCandidatesJson)
            .IsRequired();

        // Stored as the enum member name, so renaming a member changes what is written and breaks
        // matching of existing rows; names must fit in 40 characters.
        builder.Property(x => x.Status)
            .HasConversion<string>()
            .HasMaxLength(40);

        builder.Property(x => x.DegradationReason)
            .HasMaxLength(500);

        // Composite index serves lookups by algorithm filtered or ordered by frozen clock time;
        // AlgorithmId must lead for that.
        builder.HasIndex(x => new { x.AlgorithmId, x.FrozenClockUtc });
        builder.HasIndex(x => x.AlgorithmConfigVersionId);

        // Restrict blocks deleting a config version while any summary still references it.
        builder.HasOne<AlgorithmConfigVersion>()
            .WithMany()
            .HasForeignKey(x => x.AlgorithmConfigVersionId)
            .OnDelete(DeleteBehavior.Restrict);

        // Deleting a trace keeps the summary and nulls DeepTraceId, so the trace link stays
        // optional.
        builder.HasOne<AlgorithmExecutionTrace>()
            .WithMany()
            .HasForeignKey(x => x.DeepTraceId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
