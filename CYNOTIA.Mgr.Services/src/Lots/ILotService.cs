/*
 * Declares lot management: grid data, id and existence lookups, a lot-number regex check,
 * reference counts, and create, update, patch, merge and delete. Most members accept either a
 * numeric id or a lot number.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Lots.Models;

namespace CYNOTIA.Mgr.Services.Lots;

public interface ILotService
{
    Task<IEnumerable<LotGridItem>> GetLotGridDataAsync();

    Task<ErrorOr<int>> GetIdAsync(string lotNumber);
    Task<ErrorOr<bool>> LotExistsAsync(string lotNumber);
    /// <summary>
    /// This returns ErrorOr&lt;bool&gt;, so a number that does not match is false rather than an
    /// error. The pattern it checks against is not passed as a parameter.
    /// </summary>
    Task<ErrorOr<bool>> LotNumberMatchesRegexAsync(string lotNumber);
    Task<ErrorOr<LotReferenceCounts>> GetReferenceCountsAsync(int id);

    /// <summary>
    /// Create returns the new lot id.
    /// </summary>
    Task<ErrorOr<int>> CreateAsync(AddOrUpdateLot data, string updatedBy);

    Task<ErrorOr<Success>> UpdateAsync(int id, AddOrUpdateLot data, string updatedBy);
    Task<ErrorOr<Success>> UpdateAsync(string lotNumber, AddOrUpdateLot data, string updatedBy);

    /// <summary>
    /// This is keyed only by lot number, unlike the update overloads that also accept an id.
    /// </summary>
    Task<ErrorOr<Success>> AddOrUpdateAsync(string lotNumber, AddOrUpdateLot data, string updatedBy);

    /// <summary>
    /// Patch reuses AddOrUpdateLot and adds a set of field-name strings.
    /// </summary>
    Task<ErrorOr<Success>> PatchAsync(int id, AddOrUpdateLot data, HashSet<string> providedFields, string updatedBy);
    Task<ErrorOr<Success>> PatchAsync(string lotNumber, AddOrUpdateLot data, HashSet<string> providedFields, string updatedBy);

    /// <summary>
    /// Both merge overloads return a MergeLotsResult instead of Success.
    /// </summary>
    Task<ErrorOr<MergeLotsResult>> MergeAsync(
        MergeLotsWithIds data,
        string updatedBy);

    Task<ErrorOr<MergeLotsResult>> MergeAsync(
        MergeLotsWithNumbers data,
        string updatedBy);

    Task<ErrorOr<Success>> DeleteAsync(int id);
    Task<ErrorOr<Success>> DeleteAsync(string lotNumber);
}
