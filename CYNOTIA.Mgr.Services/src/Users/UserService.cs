/*
 * Manages users and their links to areas, zones and facilities through one ManagerContext.
 * Passkeys reach the database only as the upper-case hex SHA-512 of their upper-cased text, so
 * lookups and uniqueness checks first run GetEncryptedPasskey on the raw input. Create and update
 * check the name, then passkey uniqueness, then the linked group, zones and facilities, all before
 * anything is saved. Facility links carry a Sequence that NextSequence continues from the highest
 * value present. Update, deactivation and deletion refuse the reserved DELETED_USER, and deletion
 * hands the user's history to it inside one transaction.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Text;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Users.Models;
using User = CYNOTIA.Mgr.Dom.Entities.User;

#pragma warning disable CS0618 // UserArea and the legacy tables are obsolete but still stored.

namespace CYNOTIA.Mgr.Services.Users;

/// <summary>
/// Default implementation of IUserService. Passkeys are stored upper-cased and hashed the same way
/// UserUpdateService hashes them, and the built-in DELETED_USER can be neither changed nor deleted.
/// </summary>
public class UserService : IUserService
{
    /// <summary>
    /// Reserved name. Users with this name can't be updated, deactivated or deleted, and
    /// ValidateUserNameAsync refuses it in any letter case as a name for other users.
    /// </summary>
    private const string DeletedUsername = "DELETED_USER";
    private readonly ManagerContext _db;

    public UserService(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Upper-cases the passkey, then hashes it with SHA-512 into upper-case hex.
    /// </summary>
    public string GetEncryptedPasskey(string passkey)
    {
        // Upper-casing first makes lookups case-insensitive, so "ab12" and "AB12" hash to the same
        // stored value. A null passkey throws here, because ToUpper is called on it.
        return EncryptPasskey(passkey.ToUpper());
    }

    /// <summary>
    /// 0 when no DELETED_USER is stored.
    /// </summary>
    public async Task<int> GetDeletedUserIdAsync()
    {
        // OfType<int?> makes the projection nullable, so FirstOrDefaultAsync yields null rather
        // than 0 when no row matches. The ?? then turns that null into the 0 that DeleteUserAsync
        // reads as "no DELETED_USER".
        return await _db.Users
            .Where(u => u.UserName == DeletedUsername)
            .Select(u => u.Id)
            .OfType<int?>()
            .FirstOrDefaultAsync()
            .ConfigureAwait(false) ?? 0;
    }

    /// <summary>
    /// Null when no user has this id; callers check for that.
    /// </summary>
    public async Task<User> GetUserByIdAsync(int id)
    {
        // Reads through UsersWithLinks, so the result is untracked and carries its group, facility
        // and zone links. The ! only silences the nullable warning; the value can still be null.
        return (await UsersWithLinks()
            .FirstOrDefaultAsync(u => u.Id == id)
            .ConfigureAwait(false))!;
    }

    /// <summary>
    /// The passkey is encrypted as on create before the lookup; null when none matches.
    /// </summary>
    public async Task<User> GetUserByPasskeyAsync(string passkey)
    {
        // Must use the same upper-casing and hashing as CreateAsync, because only the hash is
        // stored and compared.
        string encrypted = GetEncryptedPasskey(passkey);

        return (await UsersWithLinks()
            .FirstOrDefaultAsync(u => u.Passkey == encrypted)
            .ConfigureAwait(false))!;
    }

    public async Task<IEnumerable<int>> GetUserAreaIdsAsync(int userId)
    {
        // Untracked read of the area ids alone. UsersWithLinks does not load areas, so they are
        // read here instead.
        return await _db.UserAreas
            .AsNoTracking()
            .Where(ua => ua.UserId == userId)
            .Select(ua => ua.AreaId)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    public async Task<IEnumerable<int>> GetUserZoneIdsAsync(int userId)
    {
        // Works like GetUserAreaIdsAsync but for zones. An unknown user gives an empty list, not
        // an error.
        return await _db.UserZones
            .AsNoTracking()
            .Where(uz => uz.UserId == userId)
            .Select(uz => uz.ZoneId)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    public async Task<ErrorOr<int>> CreateAsync(AddOrUpdateUser data)
    {
        // Passing null as the id means no existing user is exempt from the taken-name check.
        var userNameError = await ValidateUserNameAsync(data.UserName, null).ConfigureAwait(false);
        if (userNameError is { } unError)
        {
            return unError;
        }

        string passkey = GetEncryptedPasskey(data.Passkey);

        // Passkeys must be unique as hashes. A clash returns a generic message that does not say
        // another user holds the passkey.
        if (await _db.Users.AnyAsync(u => u.Passkey == passkey).ConfigureAwait(false))
        {
            return Error.Validation(description: "Invalid passkey.");
        }

        // Runs after the name and passkey checks. Any error returns before the entity is built, so
        // nothing is added to the context.
        var linksError = await ValidateLinksAsync(data).ConfigureAwait(false);
        if (linksError is { } lError)
        {
            return lError;
        }

        var user = new User
        {
            UserName = data.UserName,
            Passkey = passkey,
            Active = data.Active,
            ExternalId = data.ExternalId,
            GroupId = data.GroupId,
            UserGroupId = data.UserGroupId,
        };

        // Distinct stops duplicate ids in the input from producing duplicate link rows.
        foreach (int areaId in data.UserAreaIds.Distinct())
        {
            user.UserAreas.Add(new UserArea { AreaId = areaId });
        }

        foreach (int zoneId in data.UserZoneIds.Distinct())
        {
            user.UserZones.Add(new UserZone { ZoneId = zoneId });
        }

        // Facility links are numbered from 1 in the order Distinct yields them; for input [A, B,
        // A] that gives A=1 and B=2.
        int sequence = 1;
        foreach (Guid facilityId in data.UserFacilityIds.Distinct())
        {
            user.UserFacilities.Add(new UserFacility { FacilityId = facilityId, Sequence = sequence++ });
        }

        _db.Users.Add(user);
        // The link rows are inserted with the user through its navigation collections, so the
        // generated Id returned next is available after this single save.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return user.Id;
    }

    /// <summary>
    /// Overwrites every field; the area, zone and facility sets are replaced by the given ones. A
    /// passkey equal to the stored (encrypted) one is kept; turning Active off scrambles it.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateUser data)
    {
        // Loads the user tracked, with all three link collections. The set comparison below needs
        // them to decide which links to remove and which to add.
        User? user = await _db.Users
            .Include(u => u.UserAreas)
            .Include(u => u.UserZones)
            .Include(u => u.UserFacilities)
            .FirstOrDefaultAsync(u => u.Id == data.Id)
            .ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound(description: "Could not find user.");
        }

        if (user.UserName == DeletedUsername)
        {
            return Error.Conflict(description: "Cannot modify this user.");
        }

        // The name is checked only when it changes. The user's own id is passed so that its own
        // row does not count as taken.
        if (user.UserName != data.UserName)
        {
            var userNameError = await ValidateUserNameAsync(data.UserName, user.Id).ConfigureAwait(false);
            if (userNameError is { } unError)
            {
                return unError;
            }
        }

        // Compares the raw input with the stored hash. A caller that sends back the hash it read
        // keeps the passkey untouched; any other value is treated as a new passkey, hashed, and
        // must not belong to another user.
        if (data.Passkey != user.Passkey)
        {
            string passkey = GetEncryptedPasskey(data.Passkey);

            if (await _db.Users.AnyAsync(u => u.Passkey == passkey && u.Id != user.Id).ConfigureAwait(false))
            {
                return Error.Validation(description: "Invalid passkey.");
            }

            user.Passkey = passkey;
        }

        // The passkey may already have been changed on the tracked user. It is not saved if this
        // check fails, because SaveChangesAsync is reached only at the end.
        var linksError = await ValidateLinksAsync(data).ConfigureAwait(false);
        if (linksError is { } lError)
        {
            return lError;
        }

        // Compares against the stored Active before it is overwritten below. It runs after the
        // passkey step, so switching a user off replaces even a passkey sent in the same request;
        // the fresh GUID makes the new hash unrelated to the old passkey.
        if (user.Active && !data.Active)
        {
            user.Passkey = EncryptPasskey($"DEACTIVATED-{Guid.CreateVersion7()}");
        }

        user.UserName = data.UserName;
        user.Active = data.Active;
        user.ExternalId = data.ExternalId;
        user.GroupId = data.GroupId;
        user.UserGroupId = data.UserGroupId;
        user.UpdatedDateTime = DateTime.UtcNow;

        var areaIds = data.UserAreaIds.ToHashSet();
        // Set difference against the loaded links: rows whose id is absent from the new set are
        // removed, ids with no row are added, and rows in both are left alone. An empty input list
        // removes every link.
        _db.UserAreas.RemoveRange(user.UserAreas.Where(ua => !areaIds.Contains(ua.AreaId)).ToList());
        _db.UserAreas.AddRange(areaIds.Where(id => !user.UserAreas.Any(ua => ua.AreaId == id))
            .Select(id => new UserArea { UserId = user.Id, AreaId = id }).ToList());

        var zoneIds = data.UserZoneIds.ToHashSet();
        _db.UserZones.RemoveRange(user.UserZones.Where(uz => !zoneIds.Contains(uz.ZoneId)).ToList());
        _db.UserZones.AddRange(zoneIds.Where(id => !user.UserZones.Any(uz => uz.ZoneId == id))
            .Select(id => new UserZone { UserId = user.Id, ZoneId = id }).ToList());

        var facilityIds = data.UserFacilityIds.ToHashSet();
        _db.UserFacilities.RemoveRange(user.UserFacilities.Where(uf => !facilityIds.Contains(uf.FacilityId)).ToList());
        // Kept facility links keep their Sequence, and new ones continue after the highest kept
        // one. For example, links A=1, B=2, C=3 with input {A, C, D} remove B and give D Sequence
        // 4; if nothing is kept, new links start at 1.
        int sequence = NextSequence(user.UserFacilities.Where(uf => facilityIds.Contains(uf.FacilityId)).Select(uf => uf.Sequence));
        _db.UserFacilities.AddRange(facilityIds.Where(id => !user.UserFacilities.Any(uf => uf.FacilityId == id))
            .Select(id => new UserFacility { UserId = user.Id, FacilityId = id, Sequence = sequence++ }).ToList());

        // One save applies the field changes and all link removals and additions together.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Facilities the user already has are skipped; new ones follow the user's last Sequence.
    /// </summary>
    public async Task<ErrorOr<Success>> AddFacilitiesAsync(int userId, IEnumerable<Guid> facilityIds)
    {
        User? user = await _db.Users
            .Include(u => u.UserFacilities)
            .FirstOrDefaultAsync(u => u.Id == userId)
            .ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound(description: "Could not find user.");
        }

        // Distinct matters for the count check below: with [A, A], only one facility would be
        // found while two would be expected.
        var ids = facilityIds.Distinct().ToList();
        int found = await _db.Facilities.CountAsync(f => ids.Contains(f.Id)).ConfigureAwait(false);

        // Any unknown id fails the whole call before anything is added. An empty list passes this
        // check and saves nothing.
        if (found != ids.Count)
        {
            return Error.NotFound(description: "Could not find facility.");
        }

        // Continues from the highest Sequence among all the user's links, without filling gaps:
        // with 1 and 4 present, new links get 5, then 6, and so on.
        int sequence = NextSequence(user.UserFacilities.Select(uf => uf.Sequence));

        foreach (Guid facilityId in ids.Where(id => !user.UserFacilities.Any(uf => uf.FacilityId == id)))
        {
            _db.UserFacilities.Add(new UserFacility { UserId = user.Id, FacilityId = facilityId, Sequence = sequence++ });
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Zones the user already has are skipped.
    /// </summary>
    public async Task<ErrorOr<Success>> AddZonesAsync(int userId, IEnumerable<int> zoneIds)
    {
        User? user = await _db.Users
            .Include(u => u.UserZones)
            .FirstOrDefaultAsync(u => u.Id == userId)
            .ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound(description: "Could not find user.");
        }

        // Deduplicated so that the existence count can be compared with the id count, as in
        // AddFacilitiesAsync.
        var ids = zoneIds.Distinct().ToList();
        int found = await _db.Zones.CountAsync(z => ids.Contains(z.Id)).ConfigureAwait(false);

        if (found != ids.Count)
        {
            return Error.NotFound(description: "Could not find zone.");
        }

        foreach (int zoneId in ids.Where(id => !user.UserZones.Any(uz => uz.ZoneId == id)))
        {
            _db.UserZones.Add(new UserZone { UserId = user.Id, ZoneId = zoneId });
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Losing a facility also removes the user's zones in that facility; both counts are returned.
    /// </summary>
    public async Task<ErrorOr<RemoveFacilitiesFromUserResult>> RemoveFacilitiesAsync(int userId, IEnumerable<Guid> facilityIds)
    {
        // Only the user is checked. Facility ids that don't exist or aren't linked simply add
        // nothing to the counts.
        if (!await _db.Users.AnyAsync(u => u.Id == userId).ConfigureAwait(false))
        {
            return Error.NotFound(description: "Could not find user.");
        }

        var ids = facilityIds.Distinct().ToList();

        var (removedFacilities, cascadedZones) = await RemoveFacilityLinksAsync([userId], ids).ConfigureAwait(false);

        return new RemoveFacilitiesFromUserResult
        {
            RemovedFacilityCount = removedFacilities,
            CascadedZoneCount = cascadedZones,
        };
    }

    /// <summary>
    /// Users already in the facility are skipped; each new link follows that user's last Sequence.
    /// </summary>
    public async Task<ErrorOr<Success>> AddUsersToFacilityAsync(Guid facilityId, IEnumerable<int> userIds)
    {
        if (!await _db.Facilities.AnyAsync(f => f.Id == facilityId).ConfigureAwait(false))
        {
            return Error.NotFound(description: "Could not find facility.");
        }

        var ids = userIds.Distinct().ToList();

        var users = await _db.Users
            .Include(u => u.UserFacilities)
            .Where(u => ids.Contains(u.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        // Every distinct user id must exist, or nothing is added.
        if (users.Count != ids.Count)
        {
            return Error.NotFound(description: "Could not find user.");
        }

        // Sequence is computed separately for each user from that user's own highest value: a user
        // with links 1 and 2 gets 3, and a user with none gets 1.
        foreach (User user in users.Where(u => !u.UserFacilities.Any(uf => uf.FacilityId == facilityId)))
        {
            _db.UserFacilities.Add(new UserFacility
            {
                UserId = user.Id,
                FacilityId = facilityId,
                Sequence = NextSequence(user.UserFacilities.Select(uf => uf.Sequence)),
            });
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// As RemoveFacilitiesAsync, seen from the facility: the users' zones in it go too.
    /// </summary>
    public async Task<ErrorOr<RemoveUsersFromFacilityResult>> RemoveUsersFromFacilityAsync(Guid facilityId, IEnumerable<int> userIds)
    {
        if (!await _db.Facilities.AnyAsync(f => f.Id == facilityId).ConfigureAwait(false))
        {
            return Error.NotFound(description: "Could not find facility.");
        }

        // Unknown or unlinked user ids are not errors here; they just add nothing to the counts.
        var (removedUsers, cascadedZones) = await RemoveFacilityLinksAsync(userIds.Distinct().ToList(), [facilityId]).ConfigureAwait(false);

        return new RemoveUsersFromFacilityResult
        {
            RemovedUserCount = removedUsers,
            CascadedZoneCount = cascadedZones,
        };
    }

    public async Task<ErrorOr<Success>> RemoveZonesAsync(int userId, IEnumerable<int> zoneIds)
    {
        if (!await _db.Users.AnyAsync(u => u.Id == userId).ConfigureAwait(false))
        {
            return Error.NotFound(description: "Could not find user.");
        }

        var ids = zoneIds.Distinct().ToList();

        // Only existing links are loaded, so zone ids the user lacks, or that don't exist, are
        // ignored without error.
        var links = await _db.UserZones
            .Where(uz => uz.UserId == userId && ids.Contains(uz.ZoneId))
            .ToListAsync()
            .ConfigureAwait(false);

        _db.UserZones.RemoveRange(links);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// As a patch turning Active off: the passkey is scrambled so it can no longer sign in.
    /// </summary>
    public async Task<ErrorOr<Success>> DeactivateUserAsync(int userId)
    {
        User? user = await _db.Users.FirstOrDefaultAsync(u => u.Id == userId).ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound(description: "Could not find user.");
        }

        if (user.UserName == DeletedUsername)
        {
            return Error.Conflict(description: "Cannot modify this user.");
        }

        // Deactivating an already inactive user succeeds without writing anything, and the passkey
        // stays as it is.
        if (user.Active)
        {
            user.Active = false;
            user.Passkey = EncryptPasskey($"DEACTIVATED-{Guid.CreateVersion7()}");
            user.UpdatedDateTime = DateTime.UtcNow;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }

    /// <summary>
    /// The user's work history is handed to DELETED_USER (or cleared where the column allows it
    /// and no DELETED_USER is stored), work stations where the user is active are freed, the
    /// user's area, zone and facility links go, then the user row. One transaction.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteUserAsync(int userId)
    {
        User? user = await _db.Users.FirstOrDefaultAsync(u => u.Id == userId).ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound(description: "Could not find user.");
        }

        if (user.UserName == DeletedUsername)
        {
            return Error.Conflict(description: "Cannot modify this user.");
        }

        // Zero means no DELETED_USER is stored, which becomes a null target. Nullable user columns
        // are then cleared instead of reassigned.
        int deletedId = await GetDeletedUserIdAsync().ConfigureAwait(false);
        int? target = deletedId == 0 ? null : deletedId;

        // The bulk updates and deletes below run directly against the database, not through the
        // change tracker, so this transaction is what ties them to the final user removal. If any
        // step throws before the commit, disposal rolls all of them back.
        await using var transaction = await _db.Database.BeginTransactionAsync().ConfigureAwait(false);

        // Each user reference is pointed at target before the user row is removed, so these rows
        // no longer refer to the user once it is gone.
        await _db.AssemblyConsumptions.Where(x => x.UserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.UserId, target)).ConfigureAwait(false);
        await _db.AssemblyProductions.Where(x => x.UserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.UserId, target)).ConfigureAwait(false);
        await _db.Inventories.Where(x => x.UserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.UserId, target)).ConfigureAwait(false);
        await _db.Inventories.Where(x => x.LastCycleCountUserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LastCycleCountUserId, target)).ConfigureAwait(false);
        await _db.Locations.Where(x => x.LastCycleCountUserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.LastCycleCountUserId, target)).ConfigureAwait(false);
        await _db.OrderDetails.Where(x => x.VerifiedUserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.VerifiedUserId, target)).ConfigureAwait(false);
        await _db.OrderDetailPicks.Where(x => x.UserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.UserId, target)).ConfigureAwait(false);
        await _db.Packs.Where(x => x.UserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.UserId, target)).ConfigureAwait(false);
        await _db.Picks.Where(x => x.UserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.UserId, target)).ConfigureAwait(false);
        await _db.PickTicketConsolidationLineShortsPerformed.Where(x => x.UserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.UserId, target)).ConfigureAwait(false);
        await _db.PickTicketLineShortsPerformed.Where(x => x.UserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.UserId, target)).ConfigureAwait(false);
        await _db.PoDetailReceipts.Where(x => x.ReceivedUserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.ReceivedUserId, target)).ConfigureAwait(false);
        await _db.Putaways.Where(x => x.PutawayUserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.PutawayUserId, target)).ConfigureAwait(false);
        // Work stations are always freed, never handed to DELETED_USER.
        await _db.WorkStations.Where(x => x.ActiveUserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.ActiveUserId, (int?)null)).ConfigureAwait(false);

        // Cycle count rows require a user: they move to DELETED_USER when there is one, and are
        // deleted with the user otherwise.
        if (target is int deletedUserId)
        {
            await _db.CycleCounts.Where(x => x.UserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.UserId, deletedUserId)).ConfigureAwait(false);
            await _db.CycleCountsPerformed.Where(x => x.UserId == userId).ExecuteUpdateAsync(s => s.SetProperty(x => x.UserId, deletedUserId)).ConfigureAwait(false);
        }

        // Link rows are bulk-deleted before the tracked Remove, so the user row has no links left
        // when it is deleted.
        await _db.UserAreas.Where(x => x.UserId == userId).ExecuteDeleteAsync().ConfigureAwait(false);
        await _db.UserZones.Where(x => x.UserId == userId).ExecuteDeleteAsync().ConfigureAwait(false);
        await _db.UserFacilities.Where(x => x.UserId == userId).ExecuteDeleteAsync().ConfigureAwait(false);

        // The user was loaded tracked at the start, so this Remove and the save delete it within
        // the same transaction.
        _db.Users.Remove(user);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        await transaction.CommitAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Untracked, so changes made to the returned users are not saved by SaveChangesAsync. Areas
    /// are not included; GetUserAreaIdsAsync reads them.
    /// </summary>
    private IQueryable<User> UsersWithLinks()
    {
        return _db.Users
            .AsNoTracking()
            .Include(u => u.UserGroup)
            .Include(u => u.UserFacilities)
            .Include(u => u.UserZones);
    }

    /// <summary>
    /// Blank, reserved and taken names are refused; <paramref name="userId"/> is the user being
    /// renamed, which may keep its own name.
    /// </summary>
    private async Task<Error?> ValidateUserNameAsync(string userName, int? userId)
    {
        if (string.IsNullOrWhiteSpace(userName))
        {
            return Error.Validation(description: "Username can't be blank.");
        }

        // The comparison ignores case, so variants such as "deleted_user" are refused too.
        if (userName.Equals(DeletedUsername, StringComparison.OrdinalIgnoreCase))
        {
            return Error.Conflict(description: "Username is reserved and cannot be used.");
        }

        // u.Id != userId leaves out the renamed user's own row. With a null userId, no row is left
        // out.
        if (await _db.Users.AnyAsync(u => u.UserName == userName && u.Id != userId).ConfigureAwait(false))
        {
            return Error.Conflict(description: "Username already taken.");
        }

        return null;
    }

    /// <summary>
    /// The user group, zones and facilities a user is linked to must exist.
    /// </summary>
    private async Task<Error?> ValidateLinksAsync(AddOrUpdateUser data)
    {
        // The group is optional; a null id skips this check.
        if (data.UserGroupId.HasValue
            && !await _db.UserGroups.AnyAsync(ug => ug.Id == data.UserGroupId).ConfigureAwait(false))
        {
            return Error.NotFound(description: "Could not find user group.");
        }

        // Existence is checked by comparing how many distinct ids match rows with how many ids
        // were given. An empty list skips the query.
        var zoneIds = data.UserZoneIds.Distinct().ToList();
        if (zoneIds.Count > 0
            && await _db.Zones.CountAsync(z => zoneIds.Contains(z.Id)).ConfigureAwait(false) != zoneIds.Count)
        {
            return Error.NotFound(description: "Could not find zone.");
        }

        var facilityIds = data.UserFacilityIds.Distinct().ToList();
        if (facilityIds.Count > 0
            && await _db.Facilities.CountAsync(f => facilityIds.Contains(f.Id)).ConfigureAwait(false) != facilityIds.Count)
        {
            return Error.NotFound(description: "Could not find facility.");
        }

        return null;
    }

    /// <summary>
    /// Removes the links between the users and the facilities, and the users' zones in those
    /// facilities. Returns how many links and zones were removed.
    /// </summary>
    private async Task<(int Links, int Zones)> RemoveFacilityLinksAsync(List<int> userIds, List<Guid> facilityIds)
    {
        // Both queries run before either removal, so the zones found do not depend on a facility
        // link existing. A user's zones in the facility are removed even when the link itself was
        // already gone.
        var links = await _db.UserFacilities
            .Where(uf => userIds.Contains(uf.UserId) && facilityIds.Contains(uf.FacilityId))
            .ToListAsync()
            .ConfigureAwait(false);

        // Zones with no FacilityId belong to no facility and are never removed here.
        var zones = await _db.UserZones
            .Where(uz => userIds.Contains(uz.UserId)
                && uz.Zone.FacilityId != null
                && facilityIds.Contains(uz.Zone.FacilityId.Value))
            .ToListAsync()
            .ConfigureAwait(false);

        _db.UserFacilities.RemoveRange(links);
        _db.UserZones.RemoveRange(zones);
        // Saved here, so callers return straight after without saving again.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The counts are of rows removed, not ids requested. For example, two users who each lose
        // one link and two zones give (2, 4).
        return (links.Count, zones.Count);
    }

    private static int NextSequence(IEnumerable<int> sequences)
    {
        // One more than the highest value, or 1 when there is none: {2, 7} gives 8 and {} gives 1.
        return sequences.DefaultIfEmpty(0).Max() + 1;
    }

    private static string EncryptPasskey(string passkey)
    {
        using SHA512 sha = SHA512.Create();

        // Encoding.Unicode hashes the UTF-16LE bytes of the text, so a hash of the same passkey's
        // UTF-8 bytes would not match. The 64-byte digest becomes 128 hex characters.
        byte[] hash = sha.ComputeHash(Encoding.Unicode.GetBytes(passkey));
        StringBuilder sb = new StringBuilder(hash.Length * 2);

        foreach (byte b in hash)
        {
            sb.AppendFormat("{0:x2}", b);
        }

        // The x2 format writes lower-case hex, so this final ToUpper is what makes the stored form
        // upper-case.
        return sb.ToString().ToUpper();
    }
}
