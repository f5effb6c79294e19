/*
 * Contract for the stage that produces a context's starting candidate list. Its settings arrive as
 * an untyped object next to the static ParametersType inherited from IAlgorithmComponent.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Context;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Components;

public interface ICandidateSource<TContext, TCandidate> : IAlgorithmComponent
    where TContext : IAlgorithmContext<TCandidate>
{
    ValueTask<IReadOnlyList<TCandidate>> GenerateAsync(TContext ctx, object parameters, CancellationToken ct);
}
