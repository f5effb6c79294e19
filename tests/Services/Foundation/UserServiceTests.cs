using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.UserGroups;
using CYNOTIA.Mgr.Services.UserGroups.Models;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.Users.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>J10 users and user groups: IUserService, IUserUpdateService, IUserGroupService.</summary>
public class UserServiceTests
{
    private static (Facility Facility, Zone Zone) SeedFacilityWithZone(CallerHost host, string name = "Main")
    {
        var facility = new Facility { Name = name, TimeZoneId = "Etc/UTC" };
        var zone = new Zone { Name = name + "-Z1", Facility = facility };
        host.Seed(facility, zone);
        return (facility, zone);
    }

    [Fact]
    public async Task A_user_is_created_in_a_group_with_zones_and_facilities_found_by_passkey_and_patched()
    {
        using var host = new CallerHost();
        var (facility, zone) = SeedFacilityWithZone(host);
        var groupId = (await host.Get<IUserGroupService>().CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = "Pickers" })).Value;
        var users = host.Get<IUserService>();

        var created = await users.CreateAsync(new AddOrUpdateUser
        {
            UserName = "ann", Passkey = "abc1", Active = true, ExternalId = "E1", UserGroupId = groupId,
            UserZoneIds = [zone.Id], UserFacilityIds = [facility.Id],
        });

        Assert.False(created.IsError);
        var user = await users.GetUserByPasskeyAsync("ABC1");
        Assert.Equal("ann", user.UserName);
        Assert.Equal(users.GetEncryptedPasskey("abc1"), user.Passkey);
        Assert.Equal([zone.Id], await users.GetUserZoneIdsAsync(user.Id));
        Assert.Equal(groupId, user.UserGroupId);

        var patched = await host.Get<IUserUpdateService>().PatchAsync("ann", new PatchUser { UserName = "anna" }, [nameof(PatchUser.UserName)]);
        Assert.False(patched.IsError);
        user = await users.GetUserByIdAsync(user.Id);
        Assert.Equal("anna", user.UserName);
        Assert.Equal("E1", user.ExternalId);
        Assert.Single(user.UserZones);

        // Losing the facility takes the user's zones in it along.
        var removed = await users.RemoveFacilitiesAsync(user.Id, [facility.Id]);
        Assert.Equal(1, removed.Value.RemovedFacilityCount);
        Assert.Equal(1, removed.Value.CascadedZoneCount);
        Assert.Empty(await users.GetUserZoneIdsAsync(user.Id));
    }

    [Fact]
    public async Task User_names_and_ids_are_checked()
    {
        using var host = new CallerHost();
        var users = host.Get<IUserService>();
        await users.CreateAsync(new AddOrUpdateUser { UserName = "bob", Passkey = "1" });

        Assert.Equal(ErrorType.Validation, (await users.CreateAsync(new AddOrUpdateUser { UserName = " ", Passkey = "2" })).FirstError.Type);
        Assert.Equal(ErrorType.Conflict, (await users.CreateAsync(new AddOrUpdateUser { UserName = "bob", Passkey = "2" })).FirstError.Type);
        Assert.Equal(ErrorType.Conflict, (await users.CreateAsync(new AddOrUpdateUser { UserName = "deleted_user", Passkey = "2" })).FirstError.Type);
        Assert.Equal(ErrorType.Validation, (await users.CreateAsync(new AddOrUpdateUser { UserName = "bo", Passkey = "1" })).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await users.CreateAsync(new AddOrUpdateUser { UserName = "cy", Passkey = "3", UserZoneIds = [99] })).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await users.CreateAsync(new AddOrUpdateUser { UserName = "cy", Passkey = "3", UserGroupId = 99 })).FirstError.Type);

        Assert.Null(await users.GetUserByIdAsync(999));
        Assert.Equal(ErrorType.NotFound, (await users.UpdateAsync(new AddOrUpdateUser { Id = 999, UserName = "x" })).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await users.AddZonesAsync(999, [1])).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await users.AddFacilitiesAsync(1, [Guid.NewGuid()])).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await users.DeactivateUserAsync(999)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await users.DeleteUserAsync(999)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await users.AddUsersToFacilityAsync(Guid.NewGuid(), [1])).FirstError.Type);
    }

    [Fact]
    public async Task Update_facility_links_deactivate_and_delete_keep_the_deleted_user_apart()
    {
        using var host = new CallerHost();
        var (facility, zone) = SeedFacilityWithZone(host);
        var users = host.Get<IUserService>();
        var deletedUser = new User { UserName = "DELETED_USER" };
        host.Seed(deletedUser);
        int deletedId = deletedUser.Id;
        int id = (await users.CreateAsync(new AddOrUpdateUser { UserName = "cy", Passkey = "k", Active = true })).Value;

        Assert.Equal(deletedId, await users.GetDeletedUserIdAsync());
        Assert.Equal(ErrorType.Conflict, (await users.DeleteUserAsync(deletedId)).FirstError.Type);
        Assert.Equal(ErrorType.Conflict, (await users.DeactivateUserAsync(deletedId)).FirstError.Type);

        Assert.False((await users.AddUsersToFacilityAsync(facility.Id, [id])).IsError);
        Assert.False((await users.AddZonesAsync(id, [zone.Id, zone.Id])).IsError);
        var update = new AddOrUpdateUser { Id = id, UserName = "cyd", Passkey = (await users.GetUserByIdAsync(id)).Passkey, Active = true, UserZoneIds = [] , UserFacilityIds = [facility.Id] };
        Assert.False((await users.UpdateAsync(update)).IsError);
        var user = await users.GetUserByPasskeyAsync("k");
        Assert.Equal("cyd", user.UserName);
        Assert.Empty(user.UserZones);
        Assert.Single(user.UserFacilities);

        var removed = await users.RemoveUsersFromFacilityAsync(facility.Id, [id]);
        Assert.Equal(1, removed.Value.RemovedUserCount);

        Assert.False((await users.DeactivateUserAsync(id)).IsError);
        Assert.Null(await users.GetUserByPasskeyAsync("k"));
        Assert.False((await users.GetUserByIdAsync(id)).Active);

        Assert.False((await users.DeleteUserAsync(id)).IsError);
        Assert.Null(await users.GetUserByIdAsync(id));
    }

    [Fact]
    public async Task User_groups_are_named_uniquely_duplicated_listed_and_deleted()
    {
        using var host = new CallerHost();
        var groups = host.Get<IUserGroupService>();
        var data = new AddOrUpdateUserGroup { Name = "Packers", RapidScanDelay = 300 };
        data.PickingSettings.RequireItemScan = true;
        data.PickingSettings.PickLocationOverrideLocationTypes = [LocationType.Reserve];
        int id = (await groups.CreateUserGroupAsync(data)).Value;

        Assert.Equal(ErrorType.Validation, (await groups.CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = "" })).FirstError.Type);
        Assert.Equal(ErrorType.Conflict, (await groups.CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = "Packers" })).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await groups.GetUserGroupAsync(999)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await groups.DuplicateUserGroupAsync(new DuplicateUserGroup { ExistingId = 999, NewName = "X" })).FirstError.Type);
        Assert.Equal(ErrorType.Conflict, (await groups.DuplicateUserGroupAsync(new DuplicateUserGroup { ExistingId = id, NewName = "Packers" })).FirstError.Type);

        int copyId = (await groups.DuplicateUserGroupAsync(new DuplicateUserGroup { ExistingId = id, NewName = "Packers 2", UpdatedBy = "me" })).Value;
        var copy = (await groups.GetUserGroupAsync(copyId)).Value;
        Assert.Equal(300, copy.RapidScanDelay);
        Assert.True(copy.PickingSettings.RequireItemScan);
        Assert.Equal([LocationType.Reserve], copy.PickingSettings.PickLocationOverrideLocationTypes);

        data.Id = id;
        data.Name = "Packers 1";
        data.PickingSettings.RequireItemScan = false;
        Assert.False((await groups.UpdateUserGroupAsync(data)).IsError);
        Assert.False((await groups.GetUserGroupAsync(id)).Value.PickingSettings.RequireItemScan);
        Assert.Equal(ErrorType.Conflict, (await groups.UpdateUserGroupAsync(new AddOrUpdateUserGroup { Id = id, Name = "Packers 2" })).FirstError.Type);

        int userId = (await host.Get<IUserService>().CreateAsync(new AddOrUpdateUser { UserName = "dee", Passkey = "d", UserGroupId = id })).Value;
        var grid = await groups.GetUserGroupGridDisplay();
        Assert.Equal(["Packers 1", "Packers 2"], grid.Select(g => g.Name));
        Assert.Equal(1, grid[0].TotalUsers);

        Assert.False((await groups.DeleteUserGroupAsync(id)).IsError);
        Assert.Null((await host.Get<IUserService>().GetUserByIdAsync(userId)).UserGroupId);
        Assert.Equal(ErrorType.NotFound, (await groups.DeleteUserGroupAsync(id)).FirstError.Type);
    }
}
