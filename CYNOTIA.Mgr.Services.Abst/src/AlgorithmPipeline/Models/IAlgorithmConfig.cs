/*
 * Read-only view of one algorithm configuration. It holds an id, domain and name, plus the
 * bindings for every slot: one nullable candidate source, lists of probes, filters, scorers,
 * tiebreakers and objectives, and the nullable selector and solver terminals.
 */
using System;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public interface IAlgorithmConfig
{
    Guid AlgorithmId { get; }

    string Domain { get; }

    string Name { get; }

    AlgorithmStageBinding? CandidateSource { get; }

    IReadOnlyList<AlgorithmProbeBinding> Probes { get; }

    IReadOnlyList<AlgorithmFilterBinding> Filters { get; }

    IReadOnlyList<AlgorithmScorerBinding> Scorers { get; }

    IReadOnlyList<AlgorithmTiebreakerBinding> Tiebreakers { get; }

    /// <summary>
    /// Selector and Solver are both nullable; Terminal says which of the two the configuration
    /// uses.
    /// </summary>
    AlgorithmStageBinding? Selector { get; }

    AlgorithmStageBinding? Solver { get; }

    IReadOnlyList<AlgorithmObjectiveBinding> Objectives { get; }

    TerminalKind Terminal { get; }
}
