/*
 * Immutable outcome of a probe: context-wide annotations, annotations for each candidate, a
 * status, and an optional reason text.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

/// <summary>
/// Candidates are dictionary keys, so their equality decides which annotations belong to which
/// candidate.
/// </summary>
public sealed record ProbeResult<TCandidate>(
    IReadOnlyDictionary<string, object> ContextAnnotations,
    IReadOnlyDictionary<TCandidate, IReadOnlyDictionary<string, object>> PerCandidateAnnotations,
    ProbeStatus Status,
    string? UnsuccessfulReason);
