/*
 * Base binding of a type key, which defaults to an empty string, and optional JSON parameters.
 * Every slot-specific binding type inherits it.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public class AlgorithmStageBinding
{
    public string TypeKey { get; set; } = string.Empty;

    public string? ParametersJson { get; set; }
}
