/*
 * Which terminal stage a configuration actually uses.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public enum TerminalKind
{
    Selector,
    Solver
}
