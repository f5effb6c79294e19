using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Shape;

namespace CYNOTIA.Mgr.Services.AlgorithmPipeline.Admin;

/// <summary>Consumer-shaped projection exposed by <see cref="IPipelineShapeProvider"/>.</summary>
/// <remarks>
/// Validator reads probes and filters; binder docstring reads scorers; emitter docstring reads
/// objectives. The interface matches what consumers actually need rather than fanning out into
/// per-consumer interfaces.
/// </remarks>
public interface IPipelineShapeView
{
    /// <summary>
    /// Domain this shape applies to; validators, binders and emitters read the same view rather
    /// than per-consumer interfaces.
    /// </summary>
    string Domain { get; }
    TerminalAllowed TerminalAllowed { get; }
    /// <summary>
    /// Count limits for probes, which attach to filters, scorers, tiebreakers and objectives. The
    /// validator reads these together with Filters.
    /// </summary>
    SlotBounds Probes { get; }
    SlotBounds Filters { get; }
    /// <summary>
    /// Read by the binder docstring; objectives on the line below are read by the emitter
    /// docstring.
    /// </summary>
    SlotBounds Scorers { get; }
    SlotBounds Tiebreakers { get; }
    SlotBounds Objectives { get; }
    /// <summary>
    /// Upper bound on candidates for this shape. Changing it affects every consumer of the view at
    /// once.
    /// </summary>
    int MaxCandidateCount { get; }
    bool CompactTraceRequired { get; }
}
