using ErrorOr;
using CYNOTIA.Mgr.Services.Orders.Lookup.Models;

namespace CYNOTIA.Mgr.Services.Orders.Lookup;

/// <summary>
/// Resolves a typed reference to an <see cref="OrderLookupResult"/>.
///
/// Supported tiers:
///   1. Exact match across all indexed fields.
///   2. Bounded prefix match across the same fields.
///   3. Fuzzy match.
/// </summary>
public interface IOrderLookupService
{
    /// <summary>
    /// Returns the result of the first tier that matches.
    /// </summary>
    Task<ErrorOr<OrderLookupResult>> LookupAsync(string term, CancellationToken cancellationToken = default);
}
