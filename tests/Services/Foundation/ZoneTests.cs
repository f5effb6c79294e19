/*
 * Exercises the zone and zone category services end to end through a FoundationHost, which seeds
 * facilities, resolves services and exposes the database context. Each test builds its own host
 * and creates data through the services. It then checks the returned error codes and batch
 * positions, or reads rows back through host.Fresh(). Zones are addressed either by id or by name
 * plus facility name. A batch that has any failing item reports each failure with its position and
 * saves none of its items.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Shared.Errors;
using CYNOTIA.Mgr.Services.ZoneCategories;
using CYNOTIA.Mgr.Services.ZoneCategories.Models;
using CYNOTIA.Mgr.Services.Zones.Core;
using CYNOTIA.Mgr.Services.Zones.Create;
using CYNOTIA.Mgr.Services.Zones.Create.Models;
using CYNOTIA.Mgr.Services.Zones.Update;
using CYNOTIA.Mgr.Services.Zones.Update.Models;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Foundation;

// J12: zones and zone categories through IZoneCreateService, IZoneUpdateService, IZoneService, IZoneCategoryService.
public class ZoneTests
{
    /// <summary>
    /// Builds a name-addressed create request whose facility defaults to F1, which each test that
    /// calls it seeds first.
    /// </summary>
    private static CreateZoneWithNames N(string name, string facility = "F1") => new() { Name = name, FacilityName = facility };

    [Fact]
    public async Task Zones_are_created_found_updated_patched_and_deleted()
    {
        using var host = new FoundationHost();
        var f1 = await host.FacilityAsync("F1");
        await host.FacilityAsync("F2");
        var fast = (await host.Get<IZoneCategoryService>().CreateAsync(new AddOrUpdateZoneCategory { Name = "Fast", Description = "" }, "ann")).Value;

        var create = host.Get<IZoneCreateService>();
        // The tags repeat cold in another case and add a blank entry; the later full update
        // restates the tags, and the stored zone ends with the single tag cold.
        var a = (await create.CreateAsync(new CreateZoneWithIds { Name = "A", FacilityId = f1, CategoryIds = [fast], Tags = ["cold", "Cold", " "] })).Value;
        // A second zone named A is accepted because it belongs to F2, so zone names only clash
        // within one facility; more holds the new ids in request order, B then A in F2.
        var more = (await create.CreateAsync([N("B"), N("A", "F2")])).Value;
        Assert.Equal(more[1], (await host.Get<IZoneService>().GetIdAsync("A", "F2")).Value);

        var update = host.Get<IZoneUpdateService>();
        // Renames B to B2 by name and facility, so the calls after this must address it as B2.
        Assert.False((await update.UpdateAsync("B", "F1", new UpdateZoneWithNames { Name = "B2", FacilityName = "F1", Sequence = 5, Tags = ["dry"] })).IsError);
        // Only Sequence is in the field list, so the patch's Name is not applied: B2 keeps its
        // name and its sequence moves from 5 to 9.
        Assert.False((await update.PatchAsync("B2", "F1", new PatchZone { Name = "ignored", Sequence = 9 }, ["Sequence"])).IsError);
        // A full update by id restates every field of A, including its category and tag, and sets
        // its sequence to 3.
        Assert.False((await update.UpdateAsync([new UpdateZoneWithIds { Id = a, Name = "A", FacilityId = f1, Sequence = 3, CategoryIds = [fast], Tags = ["cold"] }])).IsError);

        using (var db = host.Fresh())
        {
            // Ordering by Id puts A, created first, at index 0 and B2 at index 1; the F2 zone
            // comes third and is not checked.
            var zones = await db.Zones.Include(z => z.Categories).Include(z => z.Tags).OrderBy(z => z.Id).ToListAsync();
            Assert.Equal(("A", 3, "Fast", "cold"), (zones[0].Name, zones[0].Sequence, zones[0].Categories.Single().Name, zones[0].Tags.Single().Value));
            Assert.Equal(("B2", 9, "dry"), (zones[1].Name, zones[1].Sequence, zones[1].Tags.Single().Value));
        }

        // Nothing references the three zones, so the whole batch is deleted and the table ends
        // empty.
        Assert.False((await host.Get<IZoneService>().DeleteAsync([a, more[0], more[1]])).IsError);
        Assert.Empty(host.Fresh().Zones);
    }

    /// <summary>
    /// Each entry builds a bad request from the facility id f and the category id c, which
    /// Create_refuses_bad_input seeds before calling it, and pairs it with the expected error code.
    /// </summary>
    public static TheoryData<Func<Guid, Guid, CreateZoneWithIds>, string> BadCreates => new()
    {
        { (f, _) => new() { Name = " ", FacilityId = f }, "Zone.NameRequired" },
        { (_, _) => new() { Name = "Z", FacilityId = Guid.Empty }, "Zone.FacilityRequired" },
        { (_, _) => new() { Name = "Z", FacilityId = Guid.NewGuid() }, "Zone.FacilityNotFound" },
        { (f, _) => new() { Name = "A", FacilityId = f }, "Zone.DuplicateName" },
        { (f, c) => new() { Name = "Z", FacilityId = f, CategoryIds = [c, Guid.NewGuid()] }, "Zone.CategoryNotFound" },
    };

    [Theory]
    [MemberData(nameof(BadCreates))]
    public async Task Create_refuses_bad_input(Func<Guid, Guid, CreateZoneWithIds> request, string code)
    {
        using var host = new FoundationHost();
        var f = await host.FacilityAsync("F1");
        var c = (await host.Get<IZoneCategoryService>().CreateAsync(new AddOrUpdateZoneCategory { Name = "C", Description = "" }, "ann")).Value;
        // Seeds zone A in F1, the zone the duplicate-name case collides with.
        await host.Get<IZoneCreateService>().CreateAsync(new CreateZoneWithIds { Name = "A", FacilityId = f });
        ErrorAssert.Fails(await host.Get<IZoneCreateService>().CreateAsync(request(f, c)), code);
    }

    [Fact]
    public async Task Batch_reports_each_failing_item_by_position_and_saves_nothing()
    {
        using var host = new FoundationHost();
        await host.FacilityAsync("F1");
        var create = host.Get<IZoneCreateService>();
        await create.CreateAsync(N("A"));

        // For [X, X, ""] the first X passes, the second repeats it within the batch (index 1), and
        // the empty name fails on its own (index 2); both errors are returned, not only the first.
        var dupes = await create.CreateAsync([N("X"), N("X"), N("")]);
        Assert.Equal([("Zone.DuplicateNamesInBatch", 1), ("Zone.NameRequired", 2)], dupes.Errors.Select(e => (e.Code, e.GetBatchIndex()!.Value)));
        // Y is valid, but A clashes with the zone saved above and is reported at index 1, so Y is
        // not saved either.
        var taken = await create.CreateAsync([N("Y"), N("A")]);
        Assert.Equal(("Zone.DuplicateName", 1), (taken.FirstError.Code, taken.FirstError.GetBatchIndex()!.Value));
        ErrorAssert.Fails(await create.CreateAsync(Array.Empty<CreateZoneWithIds>()), "Zone.EmptyBatch");
        // Only A from the first call remains, so none of the refused batches stored any item.
        Assert.Single(host.Fresh().Zones);
    }

    [Fact]
    public async Task Delete_refuses_zones_in_use_and_unknown_ids_and_deletes_nothing()
    {
        using var host = new FoundationHost();
        var f = await host.FacilityAsync("F1");
        var create = host.Get<IZoneCreateService>();
        var used = (await create.CreateAsync(new CreateZoneWithIds { Name = "Used", FacilityId = f })).Value;
        var free = (await create.CreateAsync(new CreateZoneWithIds { Name = "Free", FacilityId = f })).Value;
        // A location that names Used as its putaway zone makes that zone in use.
        host.Db.Locations.Add(new Location { Name = "L1", PutawayZoneId = used });
        await host.Db.SaveChangesAsync();

        var zones = host.Get<IZoneService>();
        // Free comes first and could be deleted on its own, yet the whole delete is refused
        // because Used is referenced; the error description carries Used's id.
        var inUse = await zones.DeleteAsync([free, used]);
        Assert.Equal("Zone.InUse", inUse.FirstError.Code);
        Assert.Contains($"{used}", inUse.FirstError.Description);
        // Here 999 matches no zone and is reported at its position 1, and Free again stays.
        var missing = await zones.DeleteAsync([free, 999]);
        Assert.Equal(("Zone.NotFound", 1), (missing.FirstError.Code, missing.FirstError.GetBatchIndex()!.Value));
        Assert.Equal(2, host.Fresh().Zones.Count());
    }

    [Fact]
    public async Task Updates_refuse_unknown_zones_taken_names_and_empty_patches()
    {
        using var host = new FoundationHost();
        var f = await host.FacilityAsync("F1");
        await host.Get<IZoneCreateService>().CreateAsync([new CreateZoneWithIds { Name = "A", FacilityId = f }, new CreateZoneWithIds { Name = "B", FacilityId = f }]);
        var update = host.Get<IZoneUpdateService>();
        ErrorAssert.Fails(await update.UpdateAsync(999, new UpdateZoneWithIds { Name = "Z", FacilityId = f }), "Zone.NotFound");
        // Renaming A to B in the same facility clashes with B, both through a full update and
        // through a patch that names Name.
        ErrorAssert.Fails(await update.UpdateAsync("A", "F1", new UpdateZoneWithNames { Name = "B", FacilityName = "F1" }), "Zone.DuplicateName");
        ErrorAssert.Fails(await update.PatchAsync("A", "F1", new PatchZone { Name = "B" }, ["Name"]), "Zone.DuplicateName");
        // A patch with an empty field list has nothing to apply and is refused as a validation
        // error.
        ErrorAssert.Fails(await update.PatchAsync("A", "F1", new PatchZone(), []), "General.Validation");
    }

    [Fact]
    public async Task Zone_category_names_are_unique_regardless_of_case()
    {
        using var host = new FoundationHost();
        var categories = host.Get<IZoneCategoryService>();
        await categories.CreateAsync(new AddOrUpdateZoneCategory { Name = "Bulk", Description = "" }, "ann");
        // BULK differs from Bulk only in letter case and is still refused as a conflict.
        ErrorAssert.Fails(await categories.CreateAsync(new AddOrUpdateZoneCategory { Name = "BULK", Description = "" }, "ann"), "General.Conflict");
        ErrorAssert.Fails(await categories.DeleteAsync(Guid.NewGuid()), "General.NotFound");
    }
}
