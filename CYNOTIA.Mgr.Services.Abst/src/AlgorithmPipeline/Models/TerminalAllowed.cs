/*
 * Which terminal stages are allowed: only a selector, only a solver, or either.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public enum TerminalAllowed
{
    SelectorOnly,
    SolverOnly,
    SelectorOrSolver
}
