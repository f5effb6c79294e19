/*
 * Declares purchase order operations for legacy callers. Import and merge return ErrorOr. Deletion
 * and receipt approval or rejection return plain Tasks. Header add and add-or-update return
 * LegacyImportResponse, and lookup is by PO number string.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PurchaseOrders.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     This is used for legacy web APIs and some controller actions only.
/// </summary>
[Obsolete("This is used for legacy web APIs and some controller actions only.")]
public interface ILegacyPoService
{
    Task<ErrorOr<Success>> ImportAsync(ImportPo data);
    Task<ErrorOr<Success>> MergePosAsync(IEnumerable<int> poList);
    Task DeletePoAsync(int id);
    Task RejectReceiptAsync(int id, int qty);
    /// <summary>
    /// rejected defaults to true, so a two-argument call passes true.
    /// </summary>
    Task ApproveReceiptAsync(int id, int qty, bool rejected = true);
    Task<LegacyImportResponse> AddPoAsync(LegacyImportPoHeader poHeader);
    Task<LegacyImportResponse> AddOrUpdatePoAsync(LegacyImportPoHeader poHeader);
    /// <summary>
    /// Takes an already loaded PoHeader along with the import line and returns a nullable PoDetail.
    /// </summary>
    Task<PoDetail?> CreatePoDetailLineAsync(LegacyImportPoDetail ipd, PoHeader foundPo);
    Task<LegacyResultBase> GetPoByPoNumber(string poNumber);
}
