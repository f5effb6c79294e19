/*
 * How much of the request the terminal stage managed to select.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public enum SelectionStatus
{
    FullySelected,
    PartiallySelected,
    NoneSelected
}
