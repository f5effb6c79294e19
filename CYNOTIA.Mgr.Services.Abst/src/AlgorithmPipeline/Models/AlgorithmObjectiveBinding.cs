/*
 * Objective binding that carries the objective name, a weight, an optional epsilon bound and a
 * lexicographic rank.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public class AlgorithmObjectiveBinding : AlgorithmStageBinding
{
    public string ObjectiveName { get; set; } = string.Empty;

    /// <summary>
    /// A weight of 1.0 applies unless one is set.
    /// </summary>
    public double Weight { get; set; } = 1.0;

    public double? EpsilonBound { get; set; }

    public int LexicographicRank { get; set; }
}
