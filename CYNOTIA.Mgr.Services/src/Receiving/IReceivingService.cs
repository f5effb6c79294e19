/*
 * Receiving and putaway contract for scanner workflows: listing open POs and lines, verifying
 * scanned carts, locations, lots and items, committing standard or blind receipts, and listing,
 * suggesting, verifying and committing putaways. Commit calls take nullable host-trigger actions
 * in legacy and new pairs, so callers can pass null for either form.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Receiving.Models;

namespace CYNOTIA.Mgr.Services.Receiving;
public interface IReceivingService
{
    Task<ErrorOr<IEnumerable<ReceivingPoHeader>>> GetOpenPosAsync(int userId);
    Task<ErrorOr<ReceivingGetPoLinesResponse>> GetPoLinesAsync(int userId, ReceivingGetPoLinesModel data);
    Task<ErrorOr<ReceivingGetPoLinesResponse>> ReopenPosAsync(int userId, ReceivingGetPoLinesModel data);
    Task<ErrorOr<List<ReceivingCart>>> GetAllAvailableCartsAsync(int userId);
    Task<ErrorOr<ReceivingCart>> CartVerifyAsync(int userId, string scanData);
    Task<ErrorOr<ReceivingLocation>> ReceivingLocationVerifyAsync(int userId, string scanData);
    /// <summary>
    /// Returns a plain response rather than ErrorOr, unlike the other verify calls.
    /// </summary>
    Task<ReceivingLotVerifyResponse> LotVerifyAsync(int userId, string scanData);

    /// <summary>
    /// Takes legacy and new trigger pairs for the received, putaway and complete events, six
    /// nullable actions in all.
    /// </summary>
    Task<ErrorOr<ReceivingCommitResponse>> CommitReceiptsAsync(
        int userId,
        int deviceId,
        ReceivingCommitReceiptsRequest data,
        Action<PoReceive>? legacyReceivedHostTrigger,
        Action<PurchaseOrderReceive>? newReceivedHostTrigger,
        Action<PoPutaway>? legacyPutawayHostTrigger,
        Action<PurchaseOrderPutaway>? newPutawayHostTrigger,
        Action<PoComplete>? legacyCompleteHostTrigger,
        Action<PurchaseOrderComplete>? newCompleteHostTrigger);

    Task<ErrorOr<BlindReceivingItemVerifyResponse>> ItemVerifyAsync(int userId, string data);
    Task<ErrorOr<ReceivingCart>> CartVerifyBlindAsync(int userId, string scanData);
    Task<ErrorOr<ReceivingLocation>> BlindReceivingLocationVerifyAsync(int userId, string scanData);

    /// <summary>
    /// The blind commit takes received and putaway trigger pairs but no complete triggers.
    /// </summary>
    Task<ErrorOr<BlindReceivingCommitResponse>> CommitBlindReceiptsAsync(
        int userId,
        int deviceId,
        BlindReceivingCommitRequest data,
        Action<PoReceive>? legacyReceivedHostTrigger,
        Action<PurchaseOrderReceive>? newReceivedHostTrigger,
        Action<PoPutaway>? legacyPutawayHostTrigger,
        Action<PurchaseOrderPutaway>? newPutawayHostTrigger);

    /// <summary>
    /// The scan data string is passed together with the user and device ids.
    /// </summary>
    Task<ErrorOr<List<PutawayItem>>> GetPutawaysAsync(int userId, int deviceId, string data);
    Task<ErrorOr<List<PutawayItem>>> GetAllOpenPutawaysAsync();
    Task<ErrorOr<IEnumerable<PutawaySuggestedLocation>>> GetAllSuggestedPutawayLocationsAsync(int userId, int itemId);
    Task<ErrorOr<IEnumerable<PutawaySuggestedLocation>>> GetEmptyPutawayLocationsAsync(int userId, PutawayGetEmptyLocs data);
    /// <summary>
    /// Returns a string on success rather than a response model.
    /// </summary>
    Task<ErrorOr<string>> RecordPutawayProblemReceiptAsync(
        int userId, int deviceId, PutawayRecordProblemReceiptRequest data);

    /// <summary>
    /// Commits a list of putaways and takes one legacy and one new nullable putaway trigger.
    /// </summary>
    Task<ErrorOr<PutawayCommitResponse>> CommitPutawayAsync(int userId, int deviceId, List<PutawayCommit> data,
        Action<PoPutaway>? legacyHostTrigger, Action<PurchaseOrderPutaway>? newHostTrigger);

    Task<ErrorOr<PutawaySuggestedLocation>> PutawayLocationsVerifyAsync(int userId, string locationName);
}
