/*
 * Each Record method appends exactly one TraceEvent to a single private list, and Events exposes
 * that same list rather than a copy, so a reader holding Events sees every later append. Nothing
 * in the class removes entries, so the buffer grows for the collector's lifetime.
 */
using System.Collections.Immutable;

using ErrorOr;

using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Trace;

namespace CYNOTIA.Mgr.Services.AlgorithmPipeline.Trace;

/// <summary>
/// Buffers <see cref="TraceEvent"/> entries in the order they were recorded, so the pipeline's
/// activity can be inspected afterwards through <see cref="Events"/>. Tracing is always enabled.
/// </summary>
public sealed class InMemoryAlgorithmTraceCollector : IAlgorithmTraceCollector
{
    private readonly List<TraceEvent> _events = [];

    public bool IsEnabled => true;

    public IReadOnlyList<TraceEvent> Events => _events;

    /// <summary>
    /// Only the number of candidates is recorded, not the candidates themselves.
    /// </summary>
    public void RecordCandidates<TCandidate>(IReadOnlyList<TCandidate> candidates)
        => _events.Add(new TraceEvent.Candidates(candidates.Count));

    /// <summary>
    /// The annotation keys are copied into a new array when the event is recorded, while
    /// per-candidate annotations are reduced to a count; annotation values are not passed on.
    /// </summary>
    public void RecordProbe<TCandidate>(string typeKey, int sequence, ProbeResult<TCandidate> result)
        => _events.Add(new TraceEvent.Probe(
            typeKey,
            sequence,
            result.Status,
            result.UnsuccessfulReason,
            result.ContextAnnotations.Keys.ToArray(),
            result.PerCandidateAnnotations.Count));

    /// <summary>
    /// Unlike the Candidates event, the rejected candidate itself is passed into the event along
    /// with the reason.
    /// </summary>
    public void RecordFilterReject<TCandidate>(string typeKey, int sequence, TCandidate candidate, string reason)
        => _events.Add(new TraceEvent.FilterReject(typeKey, sequence, candidate, reason));

    /// <summary>
    /// The collector does no arithmetic: raw score and applicability are read from the
    /// contribution, while the weighted value and weight sum arrive already computed by the caller.
    /// </summary>
    public void RecordScorerContribution<TCandidate>(
        string typeKey,
        int sequence,
        TCandidate candidate,
        ScoreContribution contribution,
        double weightedContribution,
        double perCandidateWeightSum)
        => _events.Add(new TraceEvent.ScorerContribution(
            typeKey,
            sequence,
            candidate,
            contribution.RawScore,
            contribution.Applicability,
            weightedContribution,
            perCandidateWeightSum));

    public void RecordObjectiveValue<TCandidate>(
        string objectiveName,
        TCandidate candidate,
        double rawValue,
        double normalisedValue)
        => _events.Add(new TraceEvent.ObjectiveValue(objectiveName, candidate, rawValue, normalisedValue));

    public void RecordTiebreakerKey<TCandidate>(string typeKey, int sequence, TCandidate candidate, IComparable key)
        => _events.Add(new TraceEvent.TiebreakerKey(typeKey, sequence, candidate, key));

    /// <summary>
    /// The selected candidates are reduced to their count.
    /// </summary>
    public void RecordResult<TCandidate>(SelectionResult<TCandidate> result)
        => _events.Add(new TraceEvent.SelectorResult(
            result.Status,
            result.Selected.Count,
            result.UnsuccessfulReason,
            result.Degraded,
            result.DegradationReason));

    /// <summary>
    /// This mirrors RecordResult but also passes the solver's objective values through unchanged.
    /// </summary>
    public void RecordSolverResult<TCandidate>(SolverResult<TCandidate> result)
        => _events.Add(new TraceEvent.SolverResult(
            result.Status,
            result.Selected.Count,
            result.ObjectiveValues,
            result.UnsuccessfulReason,
            result.Degraded,
            result.DegradationReason));

    public void RecordWarning(string message)
        => _events.Add(new TraceEvent.Warning(message));
}
