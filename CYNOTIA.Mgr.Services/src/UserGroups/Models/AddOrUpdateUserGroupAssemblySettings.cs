namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the assembly-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupAssemblySettings
{
    /// <summary>
    /// Flags start false, so a fresh section leaves assembly disabled and scan-each off.
    /// </summary>
    public bool EnableAssemblyApp { get; set; }
    public bool RequireScanEach { get; set; }
    public bool AllowTapSelection { get; set; }
    public bool AllowLotSelection { get; set; }
    public bool AllowAutoBulkProduction { get; set; }
}
