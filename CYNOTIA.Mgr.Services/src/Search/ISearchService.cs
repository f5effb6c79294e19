#region

using ErrorOr;
using CYNOTIA.Mgr.Services.Search.Models;

#endregion

namespace CYNOTIA.Mgr.Services.Search;

/// <summary>
/// One entry point: the type of search is chosen from the shape of the text, not passed in.
/// </summary>
public interface ISearchService
{
    /// <summary>
    /// Performs pattern matching to determine what kind of search to perform and returns the result
    /// </summary>
    /// <param name="data">Search filter text</param>
    Task<ErrorOr<HomeGeneralSearchResponse>> GetSearchResponseAsync(string data);
}
