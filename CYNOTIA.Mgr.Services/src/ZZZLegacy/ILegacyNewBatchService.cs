/*
 * Declares creation of empty, cell pick and pack-one batches, each yielding the new batch id
 * through ErrorOr. It also declares calls to check completion, list open compartments and add
 * fulfillments by id to a batch.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete]
public interface ILegacyNewBatchService
{
    Task<ErrorOr<int>> CreateEmptyBatchAsync(BatchType type);
    Task<ErrorOr<int>> CreateCellPickBatchAsync(LegacyCreateCellPickBatchData data);
    Task<ErrorOr<int>> CreatePackOneBatchAsync(LegacyCreatePackOneBatchData data);
    Task CheckBatchCompleteAsync(LegacyCheckBatchCompleteData data);
    Task<IEnumerable<LegacyOpenBatchCompartment>> GetOpenBatchCompartmentsAsync();
    Task<ErrorOr<Success>> AddFulfillmentsToBatch(int batchId, IEnumerable<int> fulfillmentId);
}
