/*
 * A closed set of immutable trace entries, one record kind per step a selection pipeline reports,
 * so a recorded trace is a flat list a reader can match with a switch. Entries that carry TypeKey
 * and Sequence tie back to one stage and its position, and Candidate is typed object so any
 * candidate type fits.
 */
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.AlgorithmPipeline.Trace;

/// <summary>
/// One entry recorded by <see cref="InMemoryAlgorithmTraceCollector"/>; each nested record holds
/// what the matching IAlgorithmTraceCollector call passes on.
/// </summary>
public abstract record TraceEvent
{
    /// <summary>
    /// Private, so only the nested records can derive and the set of entry kinds stays fixed.
    /// </summary>
    private TraceEvent() { }

    public sealed record Candidates(int Count) : TraceEvent;

    /// <summary>
    /// Record equality compares ContextAnnotationKeys by reference, so two probes with equal keys
    /// held in different lists are unequal.
    /// </summary>
    public sealed record Probe(
        string TypeKey,
        int Sequence,
        ProbeStatus Status,
        string? UnsuccessfulReason,
        IReadOnlyList<string> ContextAnnotationKeys,
        int PerCandidateAnnotationCount) : TraceEvent;

    public sealed record FilterReject(string TypeKey, int Sequence, object? Candidate, string Reason) : TraceEvent;

    public sealed record ScorerContribution(
        string TypeKey,
        int Sequence,
        object? Candidate,
        double RawScore,
        double Applicability,
        double WeightedContribution,
        double PerCandidateWeightSum) : TraceEvent;

    public sealed record ObjectiveValue(string ObjectiveName, object? Candidate, double RawValue, double NormalisedValue) : TraceEvent;

    public sealed record TiebreakerKey(string TypeKey, int Sequence, object? Candidate, IComparable Key) : TraceEvent;

    public sealed record SelectorResult(
        SelectionStatus Status,
        int SelectedCount,
        string? UnsuccessfulReason,
        bool Degraded,
        string? DegradationReason) : TraceEvent;

    public sealed record SolverResult(
        SelectionStatus Status,
        int SelectedCount,
        IReadOnlyDictionary<string, double> ObjectiveValues,
        string? UnsuccessfulReason,
        bool Degraded,
        string? DegradationReason) : TraceEvent;

    public sealed record Warning(string Message) : TraceEvent;
}
