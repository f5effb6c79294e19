using ErrorOr;
using CYNOTIA.Mgr.Services.Users.Models;
using User = CYNOTIA.Mgr.Dom.Entities.User;

namespace CYNOTIA.Mgr.Services.Users;

/// <summary>
/// User management operations.
/// </summary>
public interface IUserService
{
    /// <summary>
    /// Encrypts a passkey.
    /// </summary>
    string GetEncryptedPasskey(string passkey);

    /// <summary>
    /// Gets the user id of the built-in deleted user.
    /// </summary>
    Task<int> GetDeletedUserIdAsync();

    /// <summary>
    /// Gets a user with their AppRole, FacilityUsers and ZoneUsers.
    /// </summary>
    Task<User> GetUserByIdAsync(int id);

    /// <summary>
    /// Gets a user with their AppRole, FacilityUsers and ZoneUsers.
    /// </summary>
    Task<User> GetUserByPasskeyAsync(string passkey);

    /// <summary>
    /// Gets the Area IDs a user has access to.
    /// </summary>
    Task<IEnumerable<int>> GetUserAreaIdsAsync(int userId);

    /// <summary>
    /// Gets the Zone IDs a user has access to.
    /// </summary>
    Task<IEnumerable<int>> GetUserZoneIdsAsync(int userId);

    /// <summary>
    /// Creates a new user with the supplied details.
    /// </summary>
    Task<ErrorOr<int>> CreateAsync(AddOrUpdateUser data);

    /// <summary>
    /// Updates an existing user's fields with the supplied values.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateUser data);

    /// <summary>
    /// Adds the given facilities to a user.
    /// </summary>
    Task<ErrorOr<Success>> AddFacilitiesAsync(int userId, IEnumerable<Guid> facilityIds);

    /// <summary>
    /// Adds the given zones to a user.
    /// </summary>
    Task<ErrorOr<Success>> AddZonesAsync(int userId, IEnumerable<int> zoneIds);

    /// <summary>
    /// Removes the given facilities from a user.
    /// </summary>
    Task<ErrorOr<RemoveFacilitiesFromUserResult>> RemoveFacilitiesAsync(int userId, IEnumerable<Guid> facilityIds);

    /// <summary>
    /// Adds the given users to a facility.
    /// </summary>
    Task<ErrorOr<Success>> AddUsersToFacilityAsync(Guid facilityId, IEnumerable<int> userIds);

    /// <summary>
    /// Removes the given users from a facility.
    /// </summary>
    Task<ErrorOr<RemoveUsersFromFacilityResult>> RemoveUsersFromFacilityAsync(Guid facilityId, IEnumerable<int> userIds);

    /// <summary>
    /// Removes the given zones from a user.
    /// </summary>
    Task<ErrorOr<Success>> RemoveZonesAsync(int userId, IEnumerable<int> zoneIds);

    /// <summary>
    /// Deactivates a user.
    /// </summary>
    Task<ErrorOr<Success>> DeactivateUserAsync(int userId);

    /// <summary>
    /// Deletes a user.
    /// </summary>
    Task<ErrorOr<Success>> DeleteUserAsync(int userId);
}
