/*
 * Sink that gathers a trace of one pipeline run. It has one method for each point the pipeline can
 * report: starting candidates, probe results, filter rejections, scorer contributions, objective
 * values, tiebreaker keys, the selector or solver result, and warnings.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Trace;

public interface IAlgorithmTraceCollector
{
    /// <summary>
    /// Whether tracing is on; callers can check it before building costly trace data.
    /// </summary>
    bool IsEnabled { get; }

    void RecordCandidates<TCandidate>(IReadOnlyList<TCandidate> candidates);

    void RecordProbe<TCandidate>(string typeKey, int sequence, ProbeResult<TCandidate> result);

    void RecordFilterReject<TCandidate>(string typeKey, int sequence, TCandidate candidate, string reason);

    /// <summary>
    /// Takes the raw contribution together with its weighted value and the per-candidate weight
    /// sum.
    /// </summary>
    void RecordScorerContribution<TCandidate>(
        string typeKey,
        int sequence,
        TCandidate candidate,
        ScoreContribution contribution,
        double weightedContribution,
        double perCandidateWeightSum);

    /// <summary>
    /// Logs both the raw and the normalised value of an objective for one candidate.
    /// </summary>
    void RecordObjectiveValue<TCandidate>(
        string objectiveName,
        TCandidate candidate,
        double rawValue,
        double normalisedValue);

    void RecordTiebreakerKey<TCandidate>(string typeKey, int sequence, TCandidate candidate, IComparable key);

    void RecordResult<TCandidate>(SelectionResult<TCandidate> result);

    /// <summary>
    /// Solver results have their own method, separate from the one for selection results.
    /// </summary>
    void RecordSolverResult<TCandidate>(SolverResult<TCandidate> result);

    void RecordWarning(string message);
}
