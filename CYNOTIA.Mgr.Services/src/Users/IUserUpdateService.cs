using ErrorOr;
using CYNOTIA.Mgr.Services.Users.Models;

namespace CYNOTIA.Mgr.Services.Users;

/// <summary>
/// Service for updating users.
/// </summary>
public interface IUserUpdateService
{
    /// <summary>
    /// Partially updates a user: only fields present in <paramref name="data"/> are
    /// applied (see <see cref="PatchUser"/>); absent fields are left untouched.
    /// </summary>
    /// <param name="userName">The user to patch.</param>
    /// <param name="providedFields">The body's property names.</param>
    Task<ErrorOr<Success>> PatchAsync(string userName, PatchUser data, HashSet<string> providedFields);
}
