/*
 * Stores the context and location service that the search partials use, exposes the search entry
 * point, and formats cart labels.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Search.Models;

namespace CYNOTIA.Mgr.Services.Search;

/// <summary>
/// The constructor, the ISearchService entry point over PerformGeneralSearchAsync
/// (SearchService.PerformGeneralSearch.cs), and the cart-label helper it calls.
/// </summary>
public partial class SearchService
{
    private readonly ManagerContext _db;
    private readonly ILocationService _locationService;

    public SearchService(ManagerContext db, ILocationService locationService)
    {
        _db = db;
        _locationService = locationService;
    }

    /// <summary>
    /// The search text is passed on unchanged, with no validation at this level.
    /// </summary>
    public Task<ErrorOr<HomeGeneralSearchResponse>> GetSearchResponseAsync(string data) => PerformGeneralSearchAsync(data);

    /// <summary>
    /// A compartment is dropped when there is no cart. For example, ("C12","B") gives "C12:B",
    /// ("C12",null) gives "C12", and (null,"B") gives "".
    /// </summary>
    private static string BuildCartLabel(string? cartLabel, string? compartmentName)
    {
        if (string.IsNullOrEmpty(cartLabel))
            return string.Empty;

        if (!string.IsNullOrEmpty(compartmentName))
            return cartLabel + ":" + compartmentName;

        return cartLabel;
    }
}
