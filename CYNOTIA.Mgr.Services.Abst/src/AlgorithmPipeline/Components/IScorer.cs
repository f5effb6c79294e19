/*
 * Contract for a component that rates one candidate at a time and returns a ScoreContribution. It
 * also declares the annotation keys it reads.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Context;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Components;

public interface IScorer<TContext, TCandidate> : IAlgorithmComponent
    where TContext : IAlgorithmContext<TCandidate>
{
    static abstract IReadOnlyList<string> ConsumesAnnotations { get; }

    /// <summary>
    /// Returns the unweighted contribution. The trace collector's RecordScorerContribution logs it
    /// next to a weighted value and a per-candidate weight sum.
    /// </summary>
    ValueTask<ScoreContribution> ScoreAsync(TContext ctx, TCandidate candidate, object parameters, CancellationToken ct);
}
