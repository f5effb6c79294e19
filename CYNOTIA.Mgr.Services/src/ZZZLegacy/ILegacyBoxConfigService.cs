/*
 * Declares a legacy box config API marked [Obsolete]. Configs can be addressed by int id or by
 * boxCode string. CreateAsync returns an int inside ErrorOr.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Deprecated legacy box config service. Do not call from new code.
/// </summary>
[Obsolete]
public interface ILegacyBoxConfigService
{
    public Task<ErrorOr<int>> CreateAsync(LegacyAddOrUpdateBoxConfig data);
    public Task<ErrorOr<Success>> UpdateAsync(int id, LegacyAddOrUpdateBoxConfig data);
    public Task<ErrorOr<Success>> UpdateAsync(string boxCode, LegacyAddOrUpdateBoxConfig data);
    /// <summary>
    /// AddOrUpdateAsync is keyed only by boxCode, with no int id overload.
    /// </summary>
    public Task<ErrorOr<Success>> AddOrUpdateAsync(string boxCode, LegacyAddOrUpdateBoxConfig data);
    /// <summary>
    /// providedFields carries the names of the members of data that the caller supplied.
    /// </summary>
    public Task<ErrorOr<Success>> PatchAsync(string boxCode, LegacyAddOrUpdateBoxConfig data, HashSet<string> providedFields);
    public Task<ErrorOr<Success>> DeleteAsync(int id);
    public Task<ErrorOr<Success>> DeleteAsync(string boxCode);
}
