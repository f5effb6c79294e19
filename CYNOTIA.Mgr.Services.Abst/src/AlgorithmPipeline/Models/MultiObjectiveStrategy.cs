/*
 * Names the ways a solver can combine several objectives; ISolver exposes its choice through the
 * static Strategy property.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public enum MultiObjectiveStrategy
{
    WeightedScalar,
    Lexicographic,
    EpsilonConstraint,
    WeightedTchebycheff,
    Pareto
}
