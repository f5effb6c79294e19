/*
 * Pairs a search result with a type that tells callers how to read it.
 */
using CYNOTIA.Mgr.Services.Search.Models.Enums;

namespace CYNOTIA.Mgr.Services.Search.Models;

public class HomeGeneralSearchResponse
{
    public GeneralSearchType Type { get; init; }
    public required object Result { get; init; }
}
