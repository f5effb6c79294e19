/*
 * Location create (by names and by ids), update, patch, import, stub creation, unknown-location
 * lookup, empty-location search and delete are checked, together with their refusals. Most tests
 * start from HostWithZoneAsync, which gives facility F1 and zone Z1 and leaves disposal of the
 * host to the caller. Stored rows are read back through Fresh contexts.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Locations.Create;
using CYNOTIA.Mgr.Services.Locations.Create.Models;
using CYNOTIA.Mgr.Services.Locations.Models;
using CYNOTIA.Mgr.Services.Locations.Update.Models;
using CYNOTIA.Mgr.Services.Zones.Create;
using CYNOTIA.Mgr.Services.Zones.Create.Models;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Foundation;

// J13: locations through ILocationCreateService, ILocationUpdateService and ILocationService.
public class LocationTests
{
    /// <summary>
    /// The host is returned undisposed, so each caller must dispose it, as the using-discard
    /// statements below do. Facility ids are Guids and zone ids are ints.
    /// </summary>
    private static async Task<(FoundationHost Host, Guid Facility, int Zone)> HostWithZoneAsync()
    {
        var host = new FoundationHost();
        var f = await host.FacilityAsync("F1");
        var z = (await host.Get<IZoneCreateService>().CreateAsync(new CreateZoneWithIds { Name = "Z1", FacilityId = f })).Value;
        return (host, f, z);
    }

    [Fact]
    public async Task Locations_are_created_updated_patched_imported_stubbed_listed_and_deleted()
    {
        var (host, f, z) = await HostWithZoneAsync();
        using var _ = host;
        var create = host.Get<ILocationCreateService>();
        // The names model resolves F1 and Z1 by name. The ids model below takes FacilityId and
        // ZoneId directly.
        var a1 = (await create.CreateAsync(new CreateLocationWithNames { Name = "A-01", FacilityName = "F1", ZoneName = "Z1", Group = "G" })).Value;
        var a2 = (await create.CreateAsync(new CreateLocationWithIds { Name = "A-02", FacilityId = f, ZoneId = z, PutawayZoneId = z })).Value;

        var update = host.Get<ILocationUpdateService>();
        // The update gives no zone or group, and the stored A-01 later shows ZoneId null and Group
        // null, so UpdateAsync replaces the whole row.
        Assert.False((await update.UpdateAsync(a1, new UpdateLocationWithIds { Name = "A-01", DisplayName = "Aisle 1", FacilityId = f })).IsError);
        // Only PickSequence is listed, so Group "H" is not applied. That is why Group stays null.
        Assert.False((await update.PatchAsync("A-01", new PatchLocation { PickSequence = 7, Group = "H" }, ["PickSequence"])).IsError);

        var locations = host.Get<ILocationService>();
        // Results come back one per input row, in the same order. The unknown zone on C-01 fails
        // only its own row, while B-01 is still created.
        var imported = await locations.ImportAsync([
            new ImportLocation { Name = "A-02", FacilityName = "F1", Zone = "Z1", PickSequence = 9 },
            new ImportLocation { Name = "B-01" },
            new ImportLocation { Name = "C-01", FacilityName = "F1", Zone = "nope" }]);
        // The existing A-02 is matched by name, so its id comes back. The stored row later shows
        // PickSequence 9 and PutawayZoneId null, so the import overwrote both.
        Assert.Equal(a2, imported[0].Value);
        Assert.False(imported[1].IsError);
        Assert.Equal("General.NotFound", imported[2].FirstError.Code);
        // A-01 already exists and returns its id, S-1 is created, and the blank name is dropped
        // without failing the call, which gives 2 ids.
        var stubs = (await locations.CreateStubsAsync(new CreateStubLocations { LocationNames = ["A-01", "S-1", " "] })).Value;
        Assert.Equal(2, stubs.Count);
        Assert.Contains(a1, stubs);

        using (var db = host.Fresh())
        {
            var l1 = await db.Locations.SingleAsync(l => l.Id == a1);
            Assert.Equal(("Aisle 1", (int?)null, 7, (string?)null), (l1.DisplayName, l1.ZoneId, l1.PickSequence, l1.Group));
            var l2 = await db.Locations.SingleAsync(l => l.Id == a2);
            Assert.Equal((9, (int?)z, (int?)null, "A-02"), (l2.PickSequence, l2.ZoneId, l2.PutawayZoneId, l2.DisplayName));
            // No UNKNOWN row is listed at this point.
            Assert.Equal(["A-01", "A-02", "B-01", "S-1"], db.Locations.OrderBy(l => l.Name).Select(l => l.Name));
            // Inventory at A-02 makes it non-empty. B-01 and S-1 have no facility, so the search
            // filtered by F1 below returns only A-01.
            db.Inventories.Add(new Inventory { ItemMaster = new ItemMaster { ItemNumber = "SKU" }, LocationId = a2, Quantity = 1 });
            await db.SaveChangesAsync();
        }

        var unknownId = await locations.GetUnknownLocationIdAsync();
        // The synchronous lookup is called after the asynchronous one and must give the same id.
        Assert.Equal((unknownId, "UNKNOWN"), (locations.GetUnknownLocationId(), (await locations.GetUnknownLocationAsync()).Name));
        Assert.Equal(["A-01"], (await locations.GetEmptyLocationsAsync(null, f, null, null, null, null)).Select(l => l.Name));
        // A-01 has no inventory and no item referencing it, so its delete succeeds.
        Assert.False((await locations.DeleteAsync(a1)).IsError);
        Assert.False(host.Fresh().Locations.Any(l => l.Id == a1));
    }

    /// <summary>
    /// Each case is a delegate, so it can use the facility and zone ids that exist only once the
    /// host is built. The rules covered are a blank name, the seeded name TAKEN, a zone name
    /// without a facility, an unknown facility name, and an unknown zone id.
    /// </summary>
    public static TheoryData<Func<Guid, int, object>, string> BadCreates => new()
    {
        { (_, _) => new CreateLocationWithNames { Name = " " }, "General.Validation" },
        { (_, _) => new CreateLocationWithNames { Name = "TAKEN" }, "General.Conflict" },
        { (_, _) => new CreateLocationWithNames { Name = "N", ZoneName = "Z1" }, "General.Validation" },
        { (_, _) => new CreateLocationWithNames { Name = "N", FacilityName = "F9" }, "General.NotFound" },
        { (f, _) => new CreateLocationWithIds { Name = "N", FacilityId = f, ZoneId = 999 }, "General.NotFound" },
    };

    [Theory]
    [MemberData(nameof(BadCreates))]
    public async Task Create_refuses_blank_or_taken_names_and_unknown_links(Func<Guid, int, object> request, string code)
    {
        var (host, f, z) = await HostWithZoneAsync();
        using var _ = host;
        var create = host.Get<ILocationCreateService>();
        // TAKEN is seeded with no facility or zone, so only its name can collide.
        await create.CreateAsync(new CreateLocationWithIds { Name = "TAKEN" });
        // The request is sent to the overload matching its runtime type, and every case that is
        // not the ids model is cast to the names model.
        var result = request(f, z) switch
        {
            CreateLocationWithIds ids => await create.CreateAsync(ids),
            var names => await create.CreateAsync((CreateLocationWithNames)names),
        };
        ErrorAssert.Fails(result, code);
    }

    [Fact]
    public async Task Delete_and_update_refuse_what_they_must_not_touch()
    {
        using var host = new FoundationHost();
        var locations = host.Get<ILocationService>();
        var id = (await host.Get<ILocationCreateService>().CreateAsync(new CreateLocationWithIds { Name = "L1" })).Value;
        await host.Get<ILocationCreateService>().CreateAsync(new CreateLocationWithIds { Name = "L2" });
        // An item whose home location is L1 makes the delete of L1 a Conflict.
        host.Db.ItemMasters.Add(new ItemMaster { ItemNumber = "SKU", HomeLocationId = id });
        await host.Db.SaveChangesAsync();

        ErrorAssert.Fails(await locations.DeleteAsync(id), "General.Conflict");
        // The unknown location can never be deleted; it is refused as Conflict.
        ErrorAssert.Fails(await locations.DeleteAsync(await locations.GetUnknownLocationIdAsync()), "General.Conflict");
        ErrorAssert.Fails(await locations.DeleteAsync(999), "General.NotFound");
        var update = host.Get<ILocationUpdateService>();
        ErrorAssert.Fails(await update.UpdateAsync("L1", new UpdateLocationWithNames { Name = "L2" }), "General.Conflict");
        ErrorAssert.Fails(await update.UpdateAsync("nope", new UpdateLocationWithNames { Name = "X" }), "General.NotFound");
        ErrorAssert.Fails(await update.PatchAsync("L1", new PatchLocation(), []), "General.Validation");
        // The UNKNOWN location cannot be patched, even with a valid field list.
        ErrorAssert.Fails(await update.PatchAsync("UNKNOWN", new PatchLocation { PickLast = true }, ["PickLast"]), "General.Conflict");
    }
}
