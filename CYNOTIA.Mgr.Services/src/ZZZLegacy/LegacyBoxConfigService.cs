/*
 * Creates, updates, patches and deletes box configurations, finding a record by numeric id or by
 * box code. Not-found and conflict cases come back as ErrorOr results instead of exceptions.
 * Creation and full updates copy every field through Apply, while PatchAsync copies only the
 * fields named in providedFields. Each successful write calls SaveChangesAsync at once, so every
 * method is its own unit of work.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;

using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591, CS0618

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Deprecated legacy box config service, addressed by int id or box code. Patches apply through
/// LegacyBoxConfigPatchConfiguration.
/// </summary>
[Obsolete]
public class LegacyBoxConfigService : ILegacyBoxConfigService
{
    private readonly ManagerContext _db;

    public LegacyBoxConfigService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<int>> CreateAsync(LegacyAddOrUpdateBoxConfig data)
    {
        // Box codes are kept unique here: a create whose code already exists returns a conflict
        // and writes nothing.
        if (await _db.BoxConfigs.AnyAsync(b => b.BoxCode == data.BoxCode).ConfigureAwait(false))
            return Error.Conflict("General.Conflict", $"Box config '{data.BoxCode}' already exists.");

        BoxConfig boxConfig = new();
        Apply(data, boxConfig);
        _db.BoxConfigs.Add(boxConfig);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return boxConfig.Id;
    }

    /// <summary>
    /// When the id is unknown, the not-found message names data.BoxCode, because the shared
    /// overload has only the data to name.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(int id, LegacyAddOrUpdateBoxConfig data)
    {
        BoxConfig? boxConfig = await _db.BoxConfigs.FirstOrDefaultAsync(b => b.Id == id).ConfigureAwait(false);
        return await UpdateAsync(boxConfig, data).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> UpdateAsync(string boxCode, LegacyAddOrUpdateBoxConfig data)
    {
        BoxConfig? boxConfig = await _db.BoxConfigs.FirstOrDefaultAsync(b => b.BoxCode == boxCode).ConfigureAwait(false);
        return await UpdateAsync(boxConfig, data).ConfigureAwait(false);
    }

    /// <summary>
    /// Upsert by box code. An existing record is fully overwritten; otherwise CreateAsync runs,
    /// which checks and stores data.BoxCode rather than the boxCode argument.
    /// </summary>
    public async Task<ErrorOr<Success>> AddOrUpdateAsync(string boxCode, LegacyAddOrUpdateBoxConfig data)
    {
        BoxConfig? boxConfig = await _db.BoxConfigs.FirstOrDefaultAsync(b => b.BoxCode == boxCode).ConfigureAwait(false);
        if (boxConfig != null)
            return await UpdateAsync(boxConfig, data).ConfigureAwait(false);

        ErrorOr<int> created = await CreateAsync(data).ConfigureAwait(false);
        // Only success or the create errors pass through; the new id is dropped.
        return created.IsError ? created.Errors : Result.Success;
    }

    public async Task<ErrorOr<Success>> PatchAsync(string boxCode, LegacyAddOrUpdateBoxConfig data, HashSet<string> providedFields)
    {
        BoxConfig? boxConfig = await _db.BoxConfigs.FirstOrDefaultAsync(b => b.BoxCode == boxCode).ConfigureAwait(false);
        if (boxConfig == null)
            return NotFound(boxCode);

        // Patch errors are returned before any save, and a false value skips SaveChangesAsync.
        ErrorOr<bool> patchResult = PatchApplier.Apply(data, boxConfig, providedFields);
        if (patchResult.IsError)
            return patchResult.Errors;

        if (patchResult.Value)
            await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(int id)
    {
        BoxConfig? boxConfig = await _db.BoxConfigs.FirstOrDefaultAsync(b => b.Id == id).ConfigureAwait(false);
        // The id is turned into text only to name it in a not-found error.
        return await DeleteAsync(boxConfig, id.ToString()).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> DeleteAsync(string boxCode)
    {
        BoxConfig? boxConfig = await _db.BoxConfigs.FirstOrDefaultAsync(b => b.BoxCode == boxCode).ConfigureAwait(false);
        return await DeleteAsync(boxConfig, boxCode).ConfigureAwait(false);
    }

    private async Task<ErrorOr<Success>> UpdateAsync(BoxConfig? boxConfig, LegacyAddOrUpdateBoxConfig data)
    {
        if (boxConfig == null)
            return NotFound(data.BoxCode);

        Apply(data, boxConfig);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    private async Task<ErrorOr<Success>> DeleteAsync(BoxConfig? boxConfig, string key)
    {
        if (boxConfig == null)
            return NotFound(key);

        _db.BoxConfigs.Remove(boxConfig);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    private static Error NotFound(string key) => Error.NotFound("General.NotFound", $"Could not find box config '{key}'.");

    /// <summary>
    /// Overwrites every field, BoxCode included, so an update found by code can also change the
    /// record's code.
    /// </summary>
    private static void Apply(LegacyAddOrUpdateBoxConfig data, BoxConfig boxConfig)
    {
        boxConfig.Name = data.Name;
        boxConfig.BoxCode = data.BoxCode;
        boxConfig.BoxType = data.BoxType;
        boxConfig.Length = data.Length;
        boxConfig.Width = data.Width;
        boxConfig.Height = data.Height;
        boxConfig.BoxWeight = data.BoxWeight;
        boxConfig.Upc = data.Upc;
        boxConfig.Sequence = data.Sequence;
        boxConfig.IsDefault = data.IsDefault;
    }
}
