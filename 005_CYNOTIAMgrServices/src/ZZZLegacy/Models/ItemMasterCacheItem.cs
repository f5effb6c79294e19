namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// The item an allocation strategy asks the available inventory of.
/// </summary>
public class ItemMasterCacheItem(int itemMasterId)
{
    public int ItemMasterId { get; } = itemMasterId;
}
