/*
 * Declares item updates in single and batch forms, for id-based or name-based input with an
 * AddOrUpdateItemConfig, plus a patch path.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Items.Core.Models;
using CYNOTIA.Mgr.Services.Items.Update.Models;

namespace CYNOTIA.Mgr.Services.Items.Update;
public interface IItemUpdateService
{
    Task<ErrorOr<Success>> UpdateAsync(UpdateItemWithIds data, AddOrUpdateItemConfig options, string createdBy);
    Task<ErrorOr<Success>> UpdateAsync(UpdateItemWithNames data, AddOrUpdateItemConfig options, string createdBy);
    Task<ErrorOr<Success>> UpdateAsync(IReadOnlyList<UpdateItemWithIds> data, AddOrUpdateItemConfig options, string createdBy);
    Task<ErrorOr<Success>> UpdateAsync(IReadOnlyList<UpdateItemWithNames> data, AddOrUpdateItemConfig options, string createdBy);

    /// <summary>
    /// Unlike UpdateAsync, this identifies the item by item number and client. It takes a set of
    /// field-name strings alongside PatchItem instead of a config.
    /// </summary>
    Task<ErrorOr<Success>> PatchAsync(string itemNumber, string client, PatchItem data, HashSet<string> providedFields);
}
