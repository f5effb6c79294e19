using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline;

/// <summary>
/// EF entity recording a single configuration change, whether a new
/// <see cref="AlgorithmConfigVersion"/> was saved or richer metadata was
/// attached to version N.
/// </summary>
public class AlgorithmConfigChange : UniqueKeyedBaseEntity
{
    /// <summary>
    /// Domain and ChangeKind start empty; both JSON snapshots start null until a change fills them
    /// in.
    /// </summary>
    public AlgorithmConfigChange()
    {
        Domain = string.Empty;
        ChangeKind = string.Empty;
        BeforeJson = null;
        AfterJson = null;
    }

    /// <summary>
    /// The algorithm whose configuration changed.
    /// </summary>
    public Guid AlgorithmId { get; set; }

    /// <summary>
    /// Domain scope of the change; either <c>"All"</c> or a domain
    /// defined by its creator.
    /// </summary>
    public string Domain { get; set; }

    /// <summary>
    /// Label for how the config was authored. Current values:
    /// <c>"UiForm"</c>, <c>"JsonPaste"</c>, <c>"Seed"</c>.
    /// </summary>
    public string ChangeKind { get; set; }

    /// <summary>
    /// When the change was recorded in UTC. The temporal interceptor
    /// overwrites this with the frozen clock on save.
    /// </summary>
    public DateTimeOffset ChangedAtUtc { get; set; }

    /// <summary>
    /// Identity of the administrator who performed the change, or
    /// <c>null</c> for seeded or programmatic changes.
    /// </summary>
    public Guid? ChangedByUserId { get; set; }

    /// <summary>
    /// Snapshot of the prior effective configuration; <c>null</c> if no
    /// prior version existed.
    /// </summary>
    public string BeforeJson { get; set; }

    /// <summary>
    /// Snapshot of the new effective configuration immediately after
    /// the change.
    /// </summary>
    public string AfterJson { get; set; }

    /// <summary>
    /// Id of the new config version created by this change, or
    /// <c>null</c> when the change was metadata-only and created no
    /// version row.
    /// </summary>
    public Guid? ConfigVersionId { get; set; }

    /// <summary>
    /// Optional administrator-supplied note attached to metadata edits.
    /// Metadata-only changes populate this in place of ConfigVersion
    /// bumps and content deltas.
    /// </summary>
    public string Note { get; set; }
}
