/*
 * Whether an objective's value is better lower or higher.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public enum ObjectiveDirection
{
    Minimize,
    Maximize
}
