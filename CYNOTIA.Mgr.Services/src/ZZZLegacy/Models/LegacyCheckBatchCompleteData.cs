/*
 * Immutable value carrying batch id, user, device and an int-and-string callback.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public readonly record struct LegacyCheckBatchCompleteData
    (int BatchId, string User, string Device, Action<int, string> BatchCompleteAction);
