/*
 * Purchase order contract keyed by int header ids: create, import, merge, approve or reject
 * receipts, delete, close, reopen and bulk field updates.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.PurchaseOrders.Models;

namespace CYNOTIA.Mgr.Services.PurchaseOrders;
public interface IPoService
{
    Task<ErrorOr<int>> CreateAsync(AddOrUpdatePo data);
    Task<ErrorOr<Success>> ImportAsync(ImportPo data);
    Task<ErrorOr<Success>> MergePosAsync(IEnumerable<int> poList);
    Task<ErrorOr<Success>> MergePosByPoNumberAsync(IEnumerable<int> poList);
    Task<ErrorOr<Success>> ApproveReceiptAsync(int poDetailReceiptId, int qty);
    Task<ErrorOr<Success>> RejectReceiptAsync(int poDetailReceiptId, int qty);
    Task<ErrorOr<Success>> DeleteAsync(int poHeaderId);
    /// <summary>
    /// Returns a string on success; allowNonClosed is passed with the ids.
    /// </summary>
    Task<ErrorOr<string>> DeletePosAsync(IEnumerable<int> ids, bool allowNonClosed);
    /// <summary>
    /// The caller supplies the PurchaseOrderComplete action together with the ids and the username.
    /// </summary>
    Task<ErrorOr<Success>> ClosePosAsync(IEnumerable<int> ids, string username, Action<PurchaseOrderComplete> completeHostTrigger);
    Task<ErrorOr<Success>> ReopenPosAsync(IEnumerable<int> ids, string username);
    Task<ErrorOr<Success>> UpdateBolNumberAsync(IEnumerable<int> ids, string bolNumber);
    Task<ErrorOr<Success>> AddClientToPosAsync(IEnumerable<int> ids, int clientId);
}
