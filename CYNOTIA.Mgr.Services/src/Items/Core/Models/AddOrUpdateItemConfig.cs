namespace CYNOTIA.Mgr.Services.Items.Core.Models;

/// <summary>
/// Options of an item create or update.
/// </summary>
public class AddOrUpdateItemConfig
{
    /// <summary>
    /// When on, named locations that do not exist are created as stubs instead of failing the call.
    /// </summary>
    public bool CreateMissingLocations { get; set; }
}
