/*
 * Lists the five scalar properties that a partial update may copy from a PatchUser onto a User
 * entity, each source property paired with its entity property.
 */
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Users.Models;

namespace CYNOTIA.Mgr.Services.Users.Configuration;

internal class UserPatchConfiguration : IPatchConfiguration<PatchUser, User>
{
    public void Configure(PatchConfigurationBuilder<PatchUser, User> builder)
    {
        // The zone and facility id sets of PatchUser are not listed here; UserUpdateService syncs
        // those link collections itself.
        builder
            .AllowPatch(s => s.UserName, e => e.UserName)
            .AllowPatch(s => s.Passkey, e => e.Passkey)
            .AllowPatch(s => s.Active, e => e.Active)
            .AllowPatch(s => s.ExternalId, e => e.ExternalId)
            .AllowPatch(s => s.UserGroupId, e => e.UserGroupId);
    }
}
