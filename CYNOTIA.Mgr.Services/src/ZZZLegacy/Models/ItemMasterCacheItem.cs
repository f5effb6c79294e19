using System.Collections;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// The item (or items) an allocation strategy asks the available inventory of; built as
/// new(itemId) or [itemId].
/// </summary>
public class ItemMasterCacheItem : IEnumerable<int>
{
    private readonly List<int> _itemMasterIds = [];

    public ItemMasterCacheItem()
    {
    }

    public ItemMasterCacheItem(int itemMasterId) => _itemMasterIds.Add(itemMasterId);

    public IReadOnlyList<int> ItemMasterIds => _itemMasterIds;

    public void Add(int itemMasterId) => _itemMasterIds.Add(itemMasterId);

    public IEnumerator<int> GetEnumerator() => _itemMasterIds.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
