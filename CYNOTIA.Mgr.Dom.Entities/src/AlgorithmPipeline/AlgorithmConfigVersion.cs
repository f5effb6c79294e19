using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline;

/// <summary>
/// Long-lived EF entity representing a single versioned configuration
/// snapshot of an <see cref="Algorithm"/>.
/// </summary>
public class AlgorithmConfigVersion : UniqueKeyedBaseEntity
{
    /// <summary>
    /// Every string starts empty rather than null, so a hash or config that was never set shows up
    /// as an empty string.
    /// </summary>
    public AlgorithmConfigVersion()
    {
        Domain = string.Empty;
        ConfigJson = string.Empty;
        ConfigHash = string.Empty;
        ComponentVersionsJson = string.Empty;
    }

    /// <summary>
    /// The parent algorithm this config version belongs to.
    /// </summary>
    public Guid AlgorithmId { get; set; }

    /// <summary>
    /// Admin-configured dimension tag for the version. Supports
    /// facility/zone/category/customer overlays per the domain-model
    /// overview. Seed data uses <c>"All"</c> as the top-level domain.
    /// </summary>
    public string Domain { get; set; }

    /// <summary>
    /// Monotonically increasing counter within the
    /// <c>(AlgorithmId, Domain)</c> stream, allocated by the writer at
    /// save time under a per-(TenantKey, AlgorithmId) lock.
    /// </summary>
    public int VersionNumber { get; set; }

    /// <summary>
    /// When the configuration became effective in UTC. For rows created
    /// through the config writer, this equals the row's
    /// <c>CreatedAtUtc</c>; seed data can backdate it.
    /// </summary>
    public DateTimeOffset EffectiveFromUtc { get; set; }

    /// <summary>
    /// UTC stamp marking when this version was superseded by a newer
    /// row; <c>null</c> until the next write lands.
    /// </summary>
    public DateTimeOffset? SupersededAtUtc { get; set; }

    /// <summary>
    /// JSON-serialized algorithm-config JSON. Stored as a
    /// TEXT column on Postgres, NVARCHAR(max) on SQL Server,
    /// TEXT on SQLite.
    /// </summary>
    public string ConfigJson { get; set; }

    /// <summary>
    /// Deterministic short content hash of <see cref="ConfigJson"/>
    /// using SHA-256 truncated to 16 hex chars. Admin server code
    /// builds binding keys on <c>algorithmId:versionNumber:configHash</c>.
    /// </summary>
    public string ConfigHash { get; set; }

    /// <summary>
    /// JSON-serialized map of component name to content hash.
    /// Used by the admin UI when browsing previously-superseded
    /// versions for the audit pane.
    /// </summary>
    public string ComponentVersionsJson { get; set; }

    /// <summary>
    /// User identity recorded for the creator of the version. <c>null</c> for
    /// seeded versions and test-helpers created without a user identity.
    /// </summary>
    public Guid? CreatedByUserId { get; set; }
}
