/*
 * Declares item creation in single and batch forms, each accepting either id-based or name-based
 * input with an AddOrUpdateItemConfig and the creating user. Single calls return one new id, and
 * batch calls return a list of ids. Stub creation takes only CreateStubItems.
 */
using ErrorOr;

using CYNOTIA.Mgr.Services.Items.Create.Models;
using CYNOTIA.Mgr.Services.Items.Core.Models;

namespace CYNOTIA.Mgr.Services.Items.Create;

public interface IItemCreateService
{
    Task<ErrorOr<int>> CreateAsync(CreateItemWithIds data, AddOrUpdateItemConfig options, string createdBy);
    Task<ErrorOr<int>> CreateAsync(CreateItemWithNames data, AddOrUpdateItemConfig options, string createdBy);
    Task<ErrorOr<IReadOnlyList<int>>> CreateAsync(IReadOnlyList<CreateItemWithIds> data, AddOrUpdateItemConfig options, string createdBy);
    Task<ErrorOr<IReadOnlyList<int>>> CreateAsync(IReadOnlyList<CreateItemWithNames> data, AddOrUpdateItemConfig options, string createdBy);


    Task<ErrorOr<IReadOnlyList<int>>> CreateStubsAsync(CreateStubItems data);
}
