/*
 * Declares order-process management: lookup by id or name, create and update from
 * AddOrUpdateOrderProcess, linking to user groups, and deletion.
 */
using ErrorOr;

using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Services.OrderProcesses.Models;

namespace CYNOTIA.Mgr.Services.OrderProcesses;

public interface IOrderProcessService
{
    Task<ErrorOr<OrderProcess>> GetOrderProcessAsync(Guid id);
    Task<ErrorOr<OrderProcess>> GetOrderProcessAsync(string name);
    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateOrderProcess data, string updatedBy);
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateOrderProcess data, string updatedBy);

    /// <summary>
    /// Creating a single link returns the link's own Guid. RemoveUserGroupFromOrderProcessAsync
    /// takes that link id, while the bulk assign and remove methods take the process id and the
    /// group ids.
    /// </summary>
    Task<ErrorOr<Guid>> CreateOrderProcessToUserGroupAsync(Guid orderProcessId, int userGroupId);
    Task<ErrorOr<Success>> AssignOrderProcessToUserGroupsAsync(Guid orderProcessId, IEnumerable<int> userGroupIds);
    Task<ErrorOr<Success>> RemoveOrderProcessFromUserGroupsAsync(Guid orderProcessId, IEnumerable<int> userGroupIds);
    Task<ErrorOr<Success>> DeleteAsync(Guid id);

    Task<ErrorOr<Success>> RemoveUserGroupFromOrderProcessAsync(Guid orderProcessToUserGroupId);
}
