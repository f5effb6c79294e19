using ErrorOr;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.NewerModels;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     This is used for the old way of importing orders, and some PackOne code.
/// </summary>
[Obsolete("This is used for the old way of importing orders, and some PackOne code.")]
public interface ILegacyOrderService
{
    /// <summary>
    /// Import reports only Success, while the reset and remove members return an int alongside the
    /// failure case.
    /// </summary>
    Task<ErrorOr<Success>> ImportAsync(LegacyImportOrder data);
    Task<ErrorOr<int>> ResetPicksAsync(int id, int userId, Action<IEnumerable<int>> orderLockAction);
    /// <summary>
    /// The batch-complete callback type is qualified with its namespace here because the file
    /// imports only the models namespaces.
    /// </summary>
    Task<ErrorOr<int>> RemoveFromBatchAsync(int id, int userId, Action<IEnumerable<int>> orderLockAction, Action<Abst.SystemTriggers.Legacy.BatchComplete> completeBatchAction);
}
