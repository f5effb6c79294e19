using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.SystemDefaults;

/// <summary>
/// Per-domain catalogue of canonical system-default configurations.
/// </summary>
public interface ISystemDefaultProvider
{
    /// <summary>
    /// Routing key of the domain whose defaults this provider supplies.
    /// </summary>
    string Domain { get; }

    /// <summary>
    /// Each definition returned here belongs to the Domain above.
    /// </summary>
    IReadOnlyList<SystemDefaultDefinition> GetDefaults();
}
