using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline;

namespace CYNOTIA.Mgr.Dom.Configuration.AlgorithmPipeline;

/// <summary>
/// EF Core configuration for the AlgorithmExecutionTrace entity.
/// Configures primary key, required properties, indexes,
/// and foreign key to AlgorithmConfigVersion.
/// </summary>
internal class AlgorithmExecutionTraceConfiguration
    : IEntityTypeConfiguration<AlgorithmExecutionTrace>
{
    /// <summary>
    /// Configures entity properties, indexes, and relationships.
    /// </summary>
    /// <param name="builder">The entity type builder.</param>
    public void Configure(EntityTypeBuilder<AlgorithmExecutionTrace> builder)
    {
        builder.HasKey(x => x.Id);

        // Required and capped at 100 characters; longer values fail on save.
        builder.Property(x => x.Domain)
            .HasMaxLength(100)
            .IsRequired();

        builder.Property(x => x.EventsJson)
            .IsRequired();

        // Supports lookups by algorithm over a capture time range; AlgorithmId must lead.
        builder.HasIndex(x => new { x.AlgorithmId, x.CapturedAtUtc });

        // Restrict keeps a config version from being deleted while traces still reference it.
        builder.HasOne<AlgorithmConfigVersion>()
            .WithMany()
            .HasForeignKey(x => x.AlgorithmConfigVersionId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}
