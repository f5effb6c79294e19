/*
 * Maps config-change audit rows: a key on Id, required length-capped Domain and ChangeKind, an
 * optional Note, and indexes for per-algorithm history by time and for lookup by config version.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline;

namespace CYNOTIA.Mgr.Dom.Configuration.AlgorithmPipeline;

/// <summary>
/// EF configuration for the <see cref="AlgorithmConfigChange"/> audit entity.
/// </summary>
internal class AlgorithmConfigChangeConfiguration : IEntityTypeConfiguration<AlgorithmConfigChange>
{
    public void Configure(EntityTypeBuilder<AlgorithmConfigChange> builder)
    {
        builder.HasKey(x => x.Id);

        builder.Property(x => x.Domain).HasMaxLength(100).IsRequired();
        builder.Property(x => x.ChangeKind).HasMaxLength(40).IsRequired();
        builder.Property(x => x.Note).HasMaxLength(2000);

        // AlgorithmId leads, so this one index serves per-algorithm lookups as well as ranges
        // within one algorithm ordered by ChangedAtUtc.
        builder.HasIndex(x => new { x.AlgorithmId, x.ChangedAtUtc });
        builder.HasIndex(x => x.ConfigVersionId);
    }
}
