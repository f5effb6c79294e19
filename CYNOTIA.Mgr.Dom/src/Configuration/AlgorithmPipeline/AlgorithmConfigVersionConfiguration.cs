using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline;

namespace CYNOTIA.Mgr.Dom.Configuration.AlgorithmPipeline;

/// <summary>
/// EF configuration for the algorithm config version snapshot table. The unique index
/// is scoped to (AlgorithmId, VersionNumber).
/// </summary>
internal class AlgorithmConfigVersionConfiguration : IEntityTypeConfiguration<AlgorithmConfigVersion>
{
    public void Configure(EntityTypeBuilder<AlgorithmConfigVersion> builder)
    {
        builder.HasKey(x => x.Id);

        builder.Property(x => x.Domain).HasMaxLength(100).IsRequired();
        // The hash is capped at 64 characters, which fits a 64-character hex string such as a
        // SHA-256 digest.
        builder.Property(x => x.ConfigHash).HasMaxLength(64).IsRequired();
        builder.Property(x => x.ConfigJson).IsRequired();
        builder.Property(x => x.ComponentVersionsJson).IsRequired();

        // Version numbers are unique per algorithm only, so two algorithms can both have version
        // 1.
        builder.HasIndex(x => new { x.AlgorithmId, x.VersionNumber }).IsUnique();
        // This index serves lookups of the current version by domain and algorithm, filtered on
        // SupersededAtUtc.
        builder.HasIndex(x => new { x.Domain, x.AlgorithmId, x.SupersededAtUtc });
    }
}
