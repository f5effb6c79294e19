using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.AlgorithmPipeline.Runtime;

/// <summary>Resolves the algorithm(s) a probe binding aims at by snapshot address match (R0192505).</summary>
/// <remarks>
/// A probe's <c>SourceSlug</c> is stored as the target algorithm's snapshot address — an
/// equality-shaped address per <see cref="ISnapshotSlugFilterCompiler"/> (one <c>*</c> segment
/// counts). Resolution compares the address against every registered candidate's address; per the
/// address-match sugar, a candidate that declares <see cref="Quasadex.Disco.Algorithms.IProvidesProbeFragment"/>
/// (R0192439) participates by its <em>contract</em> address instead — the same path the probe
/// engine gathers from — a non-declaring candidate by its <em>implementation</em> address. Matched
/// names resolve to candidate IDs, then to <b>currently active</b> registered versions. Liveness is
/// re-checked at dispatch: a target whose versions are all inactive when the probe is evaluated
/// resolves to nothing, and the binding is skipped for that request.
/// </remarks>
public interface IProbeTargetResolver
{
    /// <summary>
    /// Returns the currently active versions only. An empty list means every target version is
    /// inactive, and the binding is skipped for that request. Liveness is re-checked at dispatch,
    /// so results should not be held across requests.
    /// </summary>
    IReadOnlyList<Guid> ResolveTargetAlgorithmIds(AlgorithmProbeBinding probe);

    /// <summary>Whether the address-matched target algorithm itself declares any probes (R0192480
    /// constraint #3). Probes attach to filters, scorers, tiebreakers, and objectives — a target
    /// under the abstract inlet slot is probeless by normatively defined position, so a probe
    /// targeting it can never run. The binder rejects that at bind time instead of producing a
    /// permanently dead binding.</summary>
    bool TargetHasProbes(Guid targetAlgorithmId);
}
