/*
 * Users and user groups are checked on a CallerHost. The first test covers creating users with
 * group, zone and facility links, lookup by passkey, patching, and moving facility and zone links
 * with their cascades. The second covers guards on names, passkeys, unknown ids and the
 * DELETED_USER placeholder. The third covers group create, duplicate, update, grid counts and
 * delete.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.UserGroups;
using CYNOTIA.Mgr.Services.UserGroups.Models;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.Users.Models;
using static CYNOTIA.Tests.Services.Foundation.CallerHost;
using static ErrorOr.ErrorType;

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>J10 users and user groups: IUserService, IUserUpdateService, IUserGroupService.</summary>
public class UserServiceTests
{
    [Fact]
    public async Task User_in_group_found_by_passkey_patched_and_linked()
    {
        using var host = new CallerHost();
        var facility = new Facility { Name = "Main" };
        var zone = new Zone { Name = "Z1", Facility = facility };
        // Facility and zone are seeded first so their ids exist when the user is created.
        host.Seed(facility, zone);
        var groupId = (await host.Get<IUserGroupService>().CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = "Pickers" })).Value;
        var users = host.Get<IUserService>();

        await users.CreateAsync(new AddOrUpdateUser { UserName = "ann", Passkey = "abc1", ExternalId = "E1", UserGroupId = groupId, UserZoneIds = [zone.Id], UserFacilityIds = [facility.Id] });
        // The user was created with "abc1" and is found with "ABC1", so the passkey match ignores
        // case. The stored Passkey equals GetEncryptedPasskey("abc1"), not the raw text.
        var user = await users.GetUserByPasskeyAsync("ABC1");
        Assert.Equal(("ann", groupId, users.GetEncryptedPasskey("abc1")), (user.UserName, user.UserGroupId, user.Passkey));

        Assert.False((await host.Get<IUserUpdateService>().PatchAsync("ann", new PatchUser { UserName = "anna" }, ["UserName"])).IsError);
        user = await users.GetUserByIdAsync(user.Id);
        // The patch changed only UserName, so ExternalId and the single zone link are kept.
        Assert.Equal(("anna", "E1", 1), (user.UserName, user.ExternalId, user.UserZones.Count));

        // Removing the facility also removes the user's zone in it, which gives 1 facility and 1
        // cascaded zone.
        var removed = (await users.RemoveFacilitiesAsync(user.Id, [facility.Id])).Value;
        Assert.Equal((1, 1), (removed.RemovedFacilityCount, removed.CascadedZoneCount));

        Assert.False((await users.AddUsersToFacilityAsync(facility.Id, [user.Id])).IsError);
        Assert.False((await users.AddZonesAsync(user.Id, [zone.Id, zone.Id])).IsError);
        // The zone was passed twice when it was re-added, yet exactly one zone link cascades, so
        // only one link was stored.
        Assert.Equal(1, (await users.RemoveUsersFromFacilityAsync(facility.Id, [user.Id])).Value.CascadedZoneCount);
    }

    [Fact]
    public async Task Names_passkeys_ids_and_deleted_user_guarded()
    {
        using var host = new CallerHost();
        var placeholder = new User { UserName = "DELETED_USER" };
        host.Seed(placeholder);
        var users = host.Get<IUserService>();
        int id = (await users.CreateAsync(new AddOrUpdateUser { UserName = "bob", Passkey = "1", Active = true })).Value;
        async Task<ErrorOr.ErrorType> Refused(AddOrUpdateUser u) => Err(await users.CreateAsync(u));

        Assert.Equal(Validation, await Refused(new() { UserName = " ", Passkey = "2" }));
        Assert.Equal(Conflict, await Refused(new() { UserName = "bob", Passkey = "2" }));
        // "deleted_user" collides with the placeholder regardless of case.
        Assert.Equal(Conflict, await Refused(new() { UserName = "deleted_user", Passkey = "2" }));
        // Passkey "1" already belongs to bob, and reuse is refused as Validation, not Conflict.
        Assert.Equal(Validation, await Refused(new() { UserName = "bo", Passkey = "1" }));
        // Zone 99 does not exist, so create reports NotFound.
        Assert.Equal(NotFound, await Refused(new() { UserName = "cy", Passkey = "3", UserZoneIds = [99] }));
        Assert.Equal(NotFound, Err(await users.AddFacilitiesAsync(id, [Guid.NewGuid()])));

        // The placeholder is found by its user name, and deleting it is refused.
        Assert.Equal(placeholder.Id, await users.GetDeletedUserIdAsync());
        Assert.Equal(Conflict, Err(await users.DeleteUserAsync(placeholder.Id)));

        Assert.False((await users.UpdateAsync(new AddOrUpdateUser { Id = id, UserName = "bobby", Passkey = "9", Active = true })).IsError);
        Assert.Equal("bobby", (await users.GetUserByPasskeyAsync("9")).UserName);
        Assert.False((await users.DeactivateUserAsync(id)).IsError);
        // A deactivated user is no longer found by passkey.
        Assert.Null(await users.GetUserByPasskeyAsync("9"));
        Assert.False((await users.DeleteUserAsync(id)).IsError);
        Assert.Null(await users.GetUserByIdAsync(id));
    }

    [Fact]
    public async Task User_groups_unique_duplicated_listed_deleted()
    {
        using var host = new CallerHost();
        var groups = host.Get<IUserGroupService>();
        var data = new AddOrUpdateUserGroup { Name = "Packers", RapidScanDelay = 300 };
        // PickingSettings is a nested object, set through the existing instance.
        data.PickingSettings.RequireItemScan = true;
        int id = (await groups.CreateUserGroupAsync(data)).Value;

        Assert.Equal(Validation, Err(await groups.CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = "" })));
        Assert.Equal(Conflict, Err(await groups.CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = "Packers" })));
        Assert.Equal(NotFound, Err(await groups.GetUserGroupAsync(999)));

        // The duplicate keeps RapidScanDelay 300 and RequireItemScan true from the original.
        var copy = (await groups.GetUserGroupAsync((await groups.DuplicateUserGroupAsync(new DuplicateUserGroup { ExistingId = id, NewName = "Packers 2" })).Value)).Value;
        Assert.Equal((300, true), (copy.RapidScanDelay, copy.PickingSettings.RequireItemScan));

        (data.Id, data.Name, data.PickingSettings.RequireItemScan) = (id, "Packers 1", false);
        // The same data object is reused with Id, a new name and RequireItemScan false, so only
        // the original group changes.
        Assert.False((await groups.UpdateUserGroupAsync(data)).IsError);
        Assert.False((await groups.GetUserGroupAsync(id)).Value.PickingSettings.RequireItemScan);

        int userId = (await host.Get<IUserService>().CreateAsync(new AddOrUpdateUser { UserName = "dee", UserGroupId = id })).Value;
        // The grid lists groups by name with user counts: one user in "Packers 1" and none in the
        // copy.
        Assert.Equal([("Packers 1", 1), ("Packers 2", 0)], (await groups.GetUserGroupGridDisplay()).Select(g => (g.Name, g.TotalUsers)));

        Assert.False((await groups.DeleteUserGroupAsync(id)).IsError);
        // Deleting the group keeps its user and clears that user's UserGroupId.
        Assert.Null((await host.Get<IUserService>().GetUserByIdAsync(userId)).UserGroupId);
        // The group is gone, so a second delete reports NotFound.
        Assert.Equal(NotFound, Err(await groups.DeleteUserGroupAsync(id)));
    }
}
