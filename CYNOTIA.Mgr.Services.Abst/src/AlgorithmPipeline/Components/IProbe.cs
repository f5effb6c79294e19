/*
 * Contract for a stage that looks at the whole candidate list at once and returns a ProbeResult.
 * It declares the annotation keys it writes, which filters, scorers, objectives, selectors,
 * solvers and tiebreakers list as keys they consume.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Context;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Components;

public interface IProbe<TContext, TCandidate> : IAlgorithmComponent
    where TContext : IAlgorithmContext<TCandidate>
{
    /// <summary>
    /// Keys this probe declares it produces; the other component contracts name the keys they need
    /// in ConsumesAnnotations.
    /// </summary>
    static abstract IReadOnlyList<string> ProducesAnnotations { get; }

    ValueTask<ProbeResult<TCandidate>> ProbeAsync(
        TContext ctx,
        IReadOnlyList<TCandidate> candidates,
        object parameters,
        CancellationToken ct);
}
