/*
 * Updates purchase orders by PO number string; PatchAsync also takes the set of provided field
 * names.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.PurchaseOrders.Models;
using CYNOTIA.Mgr.Services.PurchaseOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Update;

public interface IPoUpdateService
{
    Task<ErrorOr<Success>> UpdateAsync(string poNumber, AddOrUpdatePo data);
    Task<ErrorOr<Success>> PatchAsync(string poNumber, PatchPo data, HashSet<string> providedFields);
}
