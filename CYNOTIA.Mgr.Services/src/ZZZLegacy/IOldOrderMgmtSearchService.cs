/*
 * Obsolete search contract that turns one raw string into a HomeGeneralSearchResponse wrapped in
 * ErrorOr.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete("Use ISearchService instead. This interface will be removed after all clients are migrated to the new order management functionality.")]
public interface IOldOrderMgmtSearchService
{
    Task<ErrorOr<HomeGeneralSearchResponse>> GetSearchResponseAsync(string data);
}
