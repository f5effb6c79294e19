/*
 * Applies a partial update to one user, found by user name, and saves it in a single unit of work.
 * PatchAsync first runs all checks: the reserved user, username and passkey uniqueness, and that
 * the user group exists. It then handles deactivation and copies the provided scalar fields
 * through PatchApplier. Next it rewrites the zone and facility link rows to match the requested
 * sets. It returns an error before anything is saved if any step fails. Passkeys are compared and
 * stored as uppercase hex SHA-512 hashes from EncryptPasskey.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Text;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Users.Configuration;
using CYNOTIA.Mgr.Services.Users.Models;

namespace CYNOTIA.Mgr.Services.Users;

public class UserUpdateService : IUserUpdateService
{
    /// <summary>
    /// The user with this name cannot be patched, and no other user may be renamed to it; the
    /// rename check ignores case.
    /// </summary>
    private const string DeletedUsername = "DELETED_USER";
    private readonly ManagerContext _db;

    public UserUpdateService(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// providedFields names the properties the caller actually sent. Only those are validated,
    /// applied or synced, and an empty set is rejected.
    /// </summary>
    public async Task<ErrorOr<Success>> PatchAsync(string userName, PatchUser data, HashSet<string> providedFields)
    {
        if (providedFields.Count == 0)
        {
            return Error.Validation(description: "At least one property must be provided to apply patch operation.");
        }

        // The zone and facility links must be loaded here because the sync steps below compare
        // against user.UserZones and user.UserFacilities.
        User? user = await _db.Users
            .Include(u => u.UserZones)
            .Include(u => u.UserFacilities)
            .FirstOrDefaultAsync(u => u.UserName == userName)
            .ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound(description: "Could not find user.");
        }

        // This is 0 when no user with the reserved name exists.
        int deletedUserId = await GetDeletedUserIdAsync().ConfigureAwait(false);

        if (user.Id == deletedUserId)
        {
            return Error.Conflict(description: "Cannot modify this user.");
        }

        // The uniqueness query runs only when the name actually changes, and it excludes the
        // user's own row.
        if (providedFields.Contains(nameof(User.UserName)) && user.UserName != data.UserName)
        {
            if (data.UserName.Equals(DeletedUsername, StringComparison.OrdinalIgnoreCase))
            {
                return Error.Conflict(description: "Username is reserved and cannot be used.");
            }

            bool userNameTaken = await _db.Users.AnyAsync(u => u.UserName == data.UserName && u.Id != user.Id).ConfigureAwait(false);

            if (userNameTaken)
            {
                return Error.Conflict(description: "Username already taken.");
            }
        }

        // The supplied passkey is uppercased and then hashed, and data.Passkey is overwritten with
        // the hash. The uniqueness query therefore compares stored forms, and PatchApplier later
        // stores the hash.
        if (providedFields.Contains(nameof(User.Passkey)) && data.Passkey != user.Passkey)
        {
            data.Passkey = data.Passkey.ToUpper();
            data.Passkey = EncryptPasskey(data.Passkey);

            bool passkeyTaken = await _db.Users.AnyAsync(u => u.Passkey == data.Passkey && u.Id != user.Id).ConfigureAwait(false);

            if (passkeyTaken)
            {
                return Error.Validation(description: "Invalid passkey.");
            }
        }

        if (providedFields.Contains(nameof(User.UserGroupId)))
        {
            // A null UserGroupId skips the lookup and reaches the patch unchanged.
            if (data.UserGroupId.HasValue)
            {
                bool userGroupExists = await _db.UserGroups.AnyAsync(ug => ug.Id == data.UserGroupId).ConfigureAwait(false);

                if (!userGroupExists)
                {
                    return Error.NotFound(description: "Could not find user group.");
                }
            }
        }

        // This runs only on an active-to-inactive transition. It replaces the passkey with the
        // hash of a random marker. The set is copied before Active and Passkey are removed, so the
        // caller's set is not mutated and PatchApplier cannot overwrite these two values.
        if (providedFields.Contains(nameof(User.Active)) && user.Active && !data.Active)
        {
            user.Passkey = EncryptPasskey($"DEACTIVATED-{Guid.CreateVersion7()}");
            user.Active = false;
            providedFields = new HashSet<string>(providedFields);
            providedFields.Remove(nameof(User.Active));
            providedFields.Remove(nameof(User.Passkey));
        }

        ErrorOr<bool> patchResult = PatchApplier.Apply(data, user, providedFields);

        if (patchResult.IsError)
        {
            return patchResult.Errors;
        }

        // An empty requested set deletes every link. Otherwise the links are diffed: for current
        // zones {1,2} and requested {2,3}, zone 1's row is removed and a row for zone 3 is added.
        if (providedFields.Contains(nameof(PatchUser.UserZoneIds)))
        {
            if (!data.UserZoneIds.Any())
            {
                if (user.UserZones.Any())
                {
                    _db.UserZones.RemoveRange(user.UserZones);
                }
            }
            else
            {
                List<UserZone> removed = user.UserZones.Where(uz => !data.UserZoneIds.Contains(uz.ZoneId)).ToList();

                if (removed.Any())
                {
                    _db.UserZones.RemoveRange(removed);
                }

                IEnumerable<int> includedUserZoneIds = user.UserZones.Select(uz => uz.ZoneId);
                IEnumerable<UserZone> inserted = data.UserZoneIds
                    .Where(zoneId => !includedUserZoneIds.Contains(zoneId))
                    .Select(zoneId => new UserZone
                    {
                        UserId = user.Id,
                        ZoneId = zoneId
                    });

                // inserted is deferred, so Any and AddRange each enumerate it; AddRange tracks the
                // objects built during its own pass.
                if (inserted.Any())
                {
                    _db.UserZones.AddRange(inserted);
                }
            }
        }

        // This follows the same rules as the zone sync: an empty set clears every link, and
        // otherwise only the difference is removed or added.
        if (providedFields.Contains(nameof(PatchUser.UserFacilityIds)))
        {
            if (!data.UserFacilityIds.Any())
            {
                if (user.UserFacilities.Any())
                {
                    _db.UserFacilities.RemoveRange(user.UserFacilities);
                }
            }
            else
            {
                List<UserFacility> removed = user.UserFacilities.Where(uf => !data.UserFacilityIds.Contains(uf.FacilityId)).ToList();

                if (removed.Any())
                {
                    _db.UserFacilities.RemoveRange(removed);
                }

                IEnumerable<Guid> includedUserFacilityIds = user.UserFacilities.Select(uf => uf.FacilityId);
                IEnumerable<UserFacility> inserted = data.UserFacilityIds
                    .Where(facilityId => !includedUserFacilityIds.Contains(facilityId))
                    .Select(facilityId => new UserFacility
                    {
                        UserId = user.Id,
                        FacilityId = facilityId
                    });

                if (inserted.Any())
                {
                    _db.UserFacilities.AddRange(inserted);
                }
            }
        }

        // Every change above is committed by this one save.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    private async Task<int> GetDeletedUserIdAsync()
    {
        // Casting to int? makes FirstOrDefaultAsync yield null rather than 0 when no row matches,
        // and ?? then maps that to 0.
        return await _db.Users
            .Where(u => u.UserName == DeletedUsername)
            .Select(u => u.Id)
            .OfType<int?>()
            .FirstOrDefaultAsync()
            .ConfigureAwait(false) ?? 0;
    }

    /// <summary>
    /// Hashes the UTF-16 bytes of the input with SHA-512 and returns the 64-byte digest as 128
    /// uppercase hex characters.
    /// </summary>
    private static string EncryptPasskey(string passkey)
    {
        using SHA512 sha = SHA512.Create();

        byte[] hash = sha.ComputeHash(Encoding.Unicode.GetBytes(passkey));
        StringBuilder sb = new StringBuilder(hash.Length * 2);

        foreach (byte b in hash)
        {
            // The x2 format writes each byte as two lowercase hex digits, for example 0x0A becomes
            // "0a" and ends up as "0A" after ToUpper.
            sb.AppendFormat("{0:x2}", b);
        }

        return sb.ToString().ToUpper();
    }
}
