using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Every flag defaults to false, so a new group has assembly turned off until it is enabled.
/// </summary>
public class UserGroupAssemblySettings : BaseEntity
{
    /// <summary>
    /// Whether assembly is enabled for this group.
    /// </summary>
    public bool EnableAssemblyApp { get; set; }

    /// <summary>
    /// Whether to require scanning item for each unit during assembly.
    /// </summary>
    public bool RequireScanEach { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for assemblies.
    /// </summary>
    public bool AllowTapSelection { get; set; }

    /// <summary>
    /// Whether to allow lot selection for assemblies.
    /// </summary>
    public bool AllowLotSelection { get; set; }

    /// <summary>
    /// Whether to allow for automatic production of assemblies when a lot number is specified and a bulk assembly exists.
    /// </summary>
    public bool AllowAutoBulkProduction { get; set; }
}
