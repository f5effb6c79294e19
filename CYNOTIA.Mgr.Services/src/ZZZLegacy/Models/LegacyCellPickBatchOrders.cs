/*
 * Immutable pairing of a cell group id, a set of order ids, and a callback that takes a set of
 * order ids.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public readonly record struct LegacyCellPickBatchOrders(
    int CellGroupId,
    IEnumerable<int> OrderIds,
    Action<IEnumerable<int>> OrderLockAction);
