/*
 * Filter binding; it adds an integer Sequence to the type key and JSON parameters it inherits.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public class AlgorithmFilterBinding : AlgorithmStageBinding
{
    public int Sequence { get; set; }
}
