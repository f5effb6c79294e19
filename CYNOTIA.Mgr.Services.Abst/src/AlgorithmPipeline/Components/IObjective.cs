/*
 * Contract for an objective that turns one candidate into a double. It gives a static objective
 * name apart from its TypeKey, plus the annotation keys it reads.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Context;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Components;

public interface IObjective<TContext, TCandidate> : IAlgorithmComponent
    where TContext : IAlgorithmContext<TCandidate>
{
    /// <summary>
    /// Static name of the objective, kept apart from the TypeKey inherited from
    /// IAlgorithmComponent.
    /// </summary>
    static abstract string ObjectiveName { get; }

    static abstract IReadOnlyList<string> ConsumesAnnotations { get; }

    ValueTask<double> EvaluateAsync(TContext ctx, TCandidate candidate, object parameters, CancellationToken ct);
}
