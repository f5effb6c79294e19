/*
 * Declares the PackOne workflow: assigning pick tickets to a cart type, loading consolidations for
 * a batch, packout scanning, committing or completing a pack, unpacking, cancelling, and recording
 * problem picks. Most calls carry the user and device ids. Completion, commit and unpack return a
 * Guid or a result object.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Packing.Models;
using CYNOTIA.Mgr.Services.PackOne.Models;

namespace CYNOTIA.Mgr.Services.PackOne;

public interface IPackOneService
{
    Task<ErrorOr<Success>> AssignPickTicketsToPackOneCartTypeAsync(int cartTypeId, IEnumerable<Guid> pickTicketIds);

    Task<ErrorOr<Success>> UnassignPickTicketsFromPackOneCartTypeAsync(IEnumerable<Guid> pickTicketIds);

    Task<ErrorOr<IEnumerable<PackOneOrder>>> GetPackOneConsolidationsByBatchIdAsync(Guid batchId);

    Task<ErrorOr<IEnumerable<PackOneOrderLine>>> PackoutScanAsync(Guid batchId, string data);

    /// <summary>
    /// printTrigger is optional. When one is given, it is an Action taking an int and a Guid.
    /// </summary>
    Task<ErrorOr<Guid>> CompletePackOnePackoutAsync(
        int userId, int deviceId,
        PackOneCompletePackout data,
        Action<int, Guid>? printTrigger);

    Task<ErrorOr<PackOnePackResult>> CommitPackOnePackAsync(
        int userId,
        int deviceId,
        PackOnePackData data,
        Action<int, Guid>? printTrigger);

    /// <summary>
    /// Unpack a committed PackOne Consolidation so the pack-one workflow can
    /// run again on the same pick tickets.
    /// </summary>
    Task<ErrorOr<Guid>> UnpackPackOneConsolidationAsync(int userId, int deviceId, Guid consolidationId);

    /// <summary>
    /// Batch-removal variant of UnpackPackOneConsolidationAsync.
    /// </summary>
    Task<ErrorOr<Guid>> UnpackForBatchRemovalAsync(int userId, Guid consolidationId);

    /// <summary>
    /// Operator-initiated cancel of an in-flight (uncommitted) PackOne pack
    /// order.
    /// </summary>
    Task<ErrorOr<Success>> CancelConsolidationAsync(
        int userId,
        Guid consolidationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This records a problem pick for a single consolidation line, taking both a picked quantity
    /// and a quantity, a reason code and optional notes. It returns a
    /// PackingShippingPackagesResponse.
    /// </summary>
    Task<ErrorOr<PackingShippingPackagesResponse>> RecordPackOneProblemPickAsync(
        int deviceId,
        int userId,
        Guid consolidationLineId,
        int pickedQty,
        int quantity,
        int reasonCodeId,
        string? notes);

    /// <summary>
    /// This is the batch form; its user and device parameters come in the reverse order from the
    /// single-line method.
    /// </summary>
    Task<ErrorOr<PackOneProblemPicksBatchResult>> RecordPackOneProblemPicksAsync(
        int userId,
        int deviceId,
        RecordPackOneProblemPicksData data);

    /// <summary>
    /// Returns the shipping packages for a consolidation.
    /// </summary>
    Task<ErrorOr<List<PackingShippingPackage>>> GetShippingPackagesAsync(Guid consolidationId);
}
