/*
 * Declares managing item aliases: listing the aliases linked to an item, creating an alias on its
 * own or already linked to one or several items, linking existing aliases, importing, unlinking
 * and deleting.
 */
using ErrorOr;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.ItemAliases.Models;

namespace CYNOTIA.Mgr.Services.ItemAliases;

public interface IItemAliasService
{
    Task<ErrorOr<IEnumerable<ItemAliasInfo>>> GetAliasesForItem(int itemId);
    Task<ErrorOr<int>> CreateAsync(string value);
    /// <summary>
    /// Link calls carry a quantity and a description that defaults to an empty string.
    /// </summary>
    Task<ErrorOr<Success>> CreateAndLinkToItemAsync(string value, int itemId, int qty, string description = "");
    /// <summary>
    /// Creating and linking to several items returns an int, while the single-item form returns
    /// Success.
    /// </summary>
    Task<ErrorOr<int>> CreateAndLinkToItemsAsync(string value, IEnumerable<int> itemIds, int qty, string description = "");
    Task<ErrorOr<Success>> LinkAliasToItemAsync(int aliasId, int itemId, int qty, string description = "");
    Task<ErrorOr<Success>> LinkAliasToItemsAsync(int aliasId, IEnumerable<int> itemIds, int qty, string description = "");
    Task<ErrorOr<Success>> ImportAsync(ImportItemAlias data);
    /// <summary>
    /// Unlinking takes a metaId rather than an alias id and an item id.
    /// </summary>
    Task<ErrorOr<Success>> RemoveAliasLinkToItemAsync(int metaId);
    Task<ErrorOr<Success>> DeleteAsync(int aliasId);
}
