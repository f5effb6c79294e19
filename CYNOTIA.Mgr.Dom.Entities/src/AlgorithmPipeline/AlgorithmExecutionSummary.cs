using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline;

/// <summary>
/// EF entity - one row per top-level execution of an
/// <see cref="Algorithm"/>.
/// </summary>
public class AlgorithmExecutionSummary : UniqueKeyedBaseEntity
{
    /// <summary>
    /// Only the selected candidates start as an empty string; ObjectiveValuesJson and
    /// DegradationReason start null.
    /// </summary>
    public AlgorithmExecutionSummary()
    {
        SelectedCandidatesJson = string.Empty;
    }

    /// <summary>
    /// The parent algorithm this execution belonged to.
    /// </summary>
    public Guid AlgorithmId { get; set; }

    /// <summary>
    /// The config version active at run time; bound thread-locally
    /// for the duration of the execution.
    /// </summary>
    public Guid AlgorithmConfigVersionId { get; set; }

    /// <summary>
    /// Clock value used for the run in UTC. Determines the effective
    /// window for volatility computations and staleness checks.
    /// </summary>
    public DateTimeOffset FrozenClockUtc { get; set; }

    /// <summary>
    /// JSON-serialized ordered list of <c>CandidateId</c> guids the
    /// algorithm selected, decided by admin <c>RetainPredicate</c>
    /// rules.
    /// </summary>
    public string SelectedCandidatesJson { get; set; }

    /// <summary>
    /// JSON-serialized list of <c>(ObjectiveId, PreferredDirection,
    /// AchievedValue)</c> tuples for the run.
    /// </summary>
    public string ObjectiveValuesJson { get; set; }

    /// <summary>
    /// Partial selections are valid domain outcomes.
    /// </summary>
    public SelectionStatusEnum Status { get; set; }

    /// <summary>
    /// <c>true</c> when the run crossed any of the
    /// degradation thresholds configured on
    /// the effective config snapshot.
    /// </summary>
    public bool Degraded { get; set; }

    /// <summary>
    /// Free-text detail on which threshold was crossed and at what
    /// value; populated when <see cref="Degraded"/> is <c>true</c>.
    /// </summary>
    public string DegradationReason { get; set; }

    /// <summary>
    /// Optional link to the parent <see cref="AlgorithmExecutionTrace"/>
    /// for sampled runs whose per-component events were persisted
    /// in addition to this summary.
    /// </summary>
    public Guid? DeepTraceId { get; set; }
}
