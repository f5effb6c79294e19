/*
 * Pairs a cart type id and order ids with a callback receiving order ids.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public readonly record struct LegacyCreatePackOneBatchData
    (int CartTypeId, IEnumerable<int> OrderIds, Action<IEnumerable<int>> OrderLockAction);
