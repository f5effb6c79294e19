/*
 * Declares queueing of print messages to a print station, either for a whole batch id or for a
 * list of existing print message ids. Both calls return ErrorOr of LegacyMassMailQueueResult and
 * take an optional cancellation token.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     Drives the old print agent against old order management structures.
/// </summary>
[Obsolete("Drives the old print agent against old order management structures.")]
public interface ILegacyMassMailService
{
    Task<ErrorOr<LegacyMassMailQueueResult>> QueueBatchAsync(int batchId, int printStationId, CancellationToken cancellationToken = default);
    Task<ErrorOr<LegacyMassMailQueueResult>> RequeueMessagesAsync(IReadOnlyList<int> printMessageIds, int printStationId, CancellationToken cancellationToken = default);
}
