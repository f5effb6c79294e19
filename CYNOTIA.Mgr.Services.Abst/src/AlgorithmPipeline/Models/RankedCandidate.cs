/*
 * Immutable pairing of a candidate with its composite score and a string-keyed score breakdown.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public sealed record RankedCandidate<TCandidate>(
    TCandidate Candidate,
    double CompositeScore,
    IReadOnlyDictionary<string, double> ScorerBreakdown);
