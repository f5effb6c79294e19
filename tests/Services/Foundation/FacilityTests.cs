/*
 * Facility create, update, patch, listing by user and delete are checked against an in-memory
 * SQLite FoundationHost. Each test builds its own host, so no rows carry over between tests. Saved
 * state is read back through a second context from Fresh rather than the scoped one the services
 * use. Refusals go through ErrorAssert.Fails, which needs exactly one error carrying the given
 * code.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Facilities.Core;
using CYNOTIA.Mgr.Services.Facilities.Create;
using CYNOTIA.Mgr.Services.Facilities.Create.Models;
using CYNOTIA.Mgr.Services.Facilities.Update;
using CYNOTIA.Mgr.Services.Facilities.Update.Models;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Foundation;

// J11: facilities through IFacilityCreateService, IFacilityUpdateService and IFacilityService.
public class FacilityTests
{
    [Fact]
    public async Task Facility_is_created_updated_patched_listed_for_its_user_and_deleted()
    {
        using var host = new FoundationHost();
        // A whitespace time zone is passed here, and the stored-row check below expects Etc/UTC,
        // so a blank zone is not kept as given.
        var id = (await host.Get<IFacilityCreateService>().CreateAsync(new CreateFacilityWithNames { Name = "Main", TimeZoneId = " ", IsActive = true }, "ann")).Value;

        var update = host.Get<IFacilityUpdateService>();
        Assert.False((await update.UpdateAsync(id, new UpdateFacilityWithIds { Name = "Main DC", City = "Oslo", IsActive = true }, "bob")).IsError);
        // The patch finds the facility by its current name, "Main DC", set by the update above.
        // Only the fields in the list are applied, so Name "ignored" is dropped and only
        // Description changes.
        Assert.False((await update.PatchAsync("Main DC", new PatchFacility { Name = "ignored", Description = "North" }, ["Description"])).IsError);

        using (var db = host.Fresh())
        {
            var stored = await db.Facilities.SingleAsync();
            // UpdatedBy is still "bob" because PatchAsync takes no author, so the patch leaves the
            // update's author in place.
            Assert.Equal(("Main DC", "North", "Oslo", "Etc/UTC", "bob"), (stored.Name, stored.Description, stored.City, stored.TimeZoneId, stored.UpdatedBy));
            // The user is linked through a UserFacility row so GetUserFacilitiesAsync has a
            // facility to return.
            db.Users.Add(new User { UserName = "u1", Passkey = "", UserFacilities = { new UserFacility { FacilityId = id } } });
            await db.SaveChangesAsync();
        }

        var facilities = host.Get<IFacilityService>();
        var userId = await host.Db.Users.Select(u => u.Id).SingleAsync();
        Assert.Equal(("Main DC", "North"), (await facilities.GetUserFacilitiesAsync(userId)).Value.Select(f => (f.Name, f.Description)).Single());
        // Delete by name succeeds although a user is linked, and the facilities table is then
        // empty. A zone link, by contrast, blocks delete.
        Assert.False((await facilities.DeleteAsync("Main DC")).IsError);
        Assert.Empty(host.Fresh().Facilities);
    }

    /// <summary>
    /// The cases are a blank author, a whitespace name (both Validation), and the name F1 that is
    /// seeded before each run (Conflict).
    /// </summary>
    [Theory]
    [InlineData("", "F2", "General.Validation")]
    [InlineData("ann", " ", "General.Validation")]
    [InlineData("ann", "F1", "General.Conflict")]
    public async Task Create_refuses_blank_author_or_name_and_a_taken_name(string createdBy, string name, string code)
    {
        using var host = new FoundationHost();
        await host.FacilityAsync("F1");
        ErrorAssert.Fails(await host.Get<IFacilityCreateService>().CreateAsync(new CreateFacilityWithIds { Name = name }, createdBy), code);
    }

    [Fact]
    public async Task Update_to_a_taken_name_and_an_empty_patch_are_refused()
    {
        using var host = new FoundationHost();
        var id = await host.FacilityAsync("F1");
        await host.FacilityAsync("F2");
        var update = host.Get<IFacilityUpdateService>();
        // Renaming F1 to the existing F2 conflicts by id, and the patch by name below conflicts
        // the same way.
        ErrorAssert.Fails(await update.UpdateAsync(id, new UpdateFacilityWithIds { Name = "F2" }, "ann"), "General.Conflict");
        ErrorAssert.Fails(await update.PatchAsync("F1", new PatchFacility { Name = "F2" }, ["Name"]), "General.Conflict");
        // An empty field list is refused as Validation, even though nothing else is wrong.
        ErrorAssert.Fails(await update.PatchAsync("F1", new PatchFacility(), []), "General.Validation");
        // The string overload looks the facility up by name, so "nope" yields NotFound.
        ErrorAssert.Fails(await update.UpdateAsync("nope", new UpdateFacilityWithNames { Name = "X" }, "ann"), "General.NotFound");
    }

    [Fact]
    public async Task Delete_is_refused_while_a_zone_uses_the_facility_and_for_unknown_ones()
    {
        using var host = new FoundationHost();
        var id = await host.FacilityAsync("F1");
        // The zone referencing the facility is what turns the delete by id below into a Conflict.
        host.Db.Zones.Add(new Zone { Name = "Z", FacilityId = id });
        await host.Db.SaveChangesAsync();
        var facilities = host.Get<IFacilityService>();
        ErrorAssert.Fails(await facilities.DeleteAsync(id), "General.Conflict");
        ErrorAssert.Fails(await facilities.DeleteAsync(Guid.NewGuid()), "General.NotFound");
        // A whitespace name is refused as Validation before any lookup could report NotFound.
        ErrorAssert.Fails(await facilities.DeleteAsync(" "), "General.Validation");
    }
}
