/*
 * Declares a cancellable operation that applies pack shorts from ApplyPackShortsData.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.PackShorts;

public interface IPackShortService
{
    Task<ErrorOr<Success>> ApplyPackShortsAsync(Models.ApplyPackShortsData data, CancellationToken cancellationToken = default);
}
