/*
 * Declares user group operations: fetch one group, create or duplicate one (each returns an int
 * id), update, delete, and list rows for a grid. Failures come back as ErrorOr errors.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.UserGroups.Models;

namespace CYNOTIA.Mgr.Services.UserGroups;

public interface IUserGroupService
{
    Task<ErrorOr<UserGroup>> GetUserGroupAsync(int userGroupId);

    Task<ErrorOr<int>> CreateUserGroupAsync(AddOrUpdateUserGroup data);

    Task<ErrorOr<Success>> UpdateUserGroupAsync(AddOrUpdateUserGroup data);

    Task<ErrorOr<int>> DuplicateUserGroupAsync(DuplicateUserGroup data);

    Task<ErrorOr<Success>> DeleteUserGroupAsync(int userGroupId);

    Task<List<UserGroupGridDisplay>> GetUserGroupGridDisplay();
}
