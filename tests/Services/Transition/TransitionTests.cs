using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Transition;
using CYNOTIA.Mgr.Services.Transition.Models;
using ErrorOr;
using Microsoft.Extensions.DependencyInjection;

#pragma warning disable CS0618 // Area, AreaMapping, AreaZoneMapping are [Obsolete] transition helpers

namespace CYNOTIA.Tests.Services.Transition;

/// <summary>
/// J36 on the SQLite stand-in, through the services as a caller builds them: map legacy areas (and
/// area/source-zone partitions) to facilities and zones. Nothing on these paths needs SQL Server.
/// </summary>
public class TransitionTests
{
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddLogging();
        services.AddScoped<IAreaMappingService, AreaMappingService>();
        services.AddScoped<IAreaZoneMappingService, AreaZoneMappingService>();
        return services.BuildServiceProvider();
    }

    private sealed record Seed(Area Bulk, Area Pick, Zone Legacy, Facility Plant, Zone Target);

    /// <summary>Two legacy areas, a legacy zone, a facility with a target zone, and three locations:
    /// two in (Bulk, Legacy), one in (Pick, no zone).</summary>
    private static async Task<Seed> SeedAsync(ManagerContext ctx)
    {
        var plant = new Facility { Name = "Plant" };
        var target = new Zone { Name = "Target", Type = ZoneType.Pick, Facility = plant };
        var legacy = new Zone { Name = "Legacy", Type = ZoneType.Backstock };
        var bulk = new Area { Id = 1, Name = "Bulk", AreaType = AreaType.Overflow };
        var pick = new Area { Id = 2, Name = "Pick", AreaType = AreaType.Picking };
        ctx.AddRange(plant, target, legacy, bulk, pick);
        ctx.Locations.AddRange(
            new Location { Name = "B1", Area = bulk, Zone = legacy },
            new Location { Name = "B2", Area = bulk, Zone = legacy },
            new Location { Name = "P1", Area = pick });
        await ctx.SaveChangesAsync();
        return new Seed(bulk, pick, legacy, plant, target);
    }

    [Fact]
    public async Task J36_area_mapping_and_area_zone_partitions()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var s = await SeedAsync(ctx);
        var areas = sp.GetRequiredService<IAreaMappingService>();

        // area mappings: one to a facility, then switched to a zone (the facility id is cleared)
        Assert.Equal(2, (await areas.GetUnmappedAreasAsync()).Value.Count);
        var m = (await areas.CreateOrUpdateAsync(s.Bulk.Id, AreaMappedEntityType.Facility, s.Plant.Id, null, "tester")).Value;
        var bulk = await areas.BulkCreateOrUpdateAsync([new() { AreaId = s.Bulk.Id, MappedEntityType = AreaMappedEntityType.Zone, ZoneId = s.Target.Id }], "tester");
        Assert.Equal((m.Id, (Guid?)null, (int?)s.Target.Id), (bulk.Value.Single().Id, bulk.Value.Single().FacilityId, bulk.Value.Single().ZoneId));
        Assert.Equal("Target", (await areas.GetByAreaIdAsync(s.Bulk.Id)).Value!.Zone!.Name);
        Assert.Equal(s.Pick.Id, (await areas.GetUnmappedAreasAsync()).Value.Single().Id);
        Assert.Single((await areas.GetAllAsync()).Value);
        // rules: user, target id, target and area existence, unknown mapping
        Assert.Equal("AreaMapping.UserRequired", (await areas.CreateOrUpdateAsync(s.Pick.Id, AreaMappedEntityType.Zone, null, s.Target.Id, " ")).FirstError.Code);
        Assert.Equal("AreaMapping.FacilityIdRequired", (await areas.CreateOrUpdateAsync(s.Pick.Id, AreaMappedEntityType.Facility, null, null, "t")).FirstError.Code);
        Assert.Equal("AreaMapping.ZoneNotFound", (await areas.CreateOrUpdateAsync(99, AreaMappedEntityType.Zone, null, 999, "t")).FirstError.Code);
        Assert.Equal("AreaMapping.AreaNotFound", (await areas.CreateOrUpdateAsync(99, AreaMappedEntityType.Zone, null, s.Target.Id, "t")).FirstError.Code);
        Assert.False((await areas.DeleteAsync(m.Id)).IsError);
        Assert.Equal(ErrorType.NotFound, (await areas.DeleteAsync(m.Id)).FirstError.Type);

        // area/zone partitions: the location groups, each with its mapping once made
        var zones = sp.GetRequiredService<IAreaZoneMappingService>();
        var parts = (await zones.GetPartitionsAsync()).Value;
        Assert.Equal([("Bulk", "Legacy", 2), ("Pick", (string?)null, 1)], parts.Select(p => (p.AreaName!, p.SourceZoneName, p.LocationCount)));
        Assert.All(parts, p => Assert.Null(p.MappingId));
        var ids = (await zones.BulkCreateOrUpdateAsync(
        [
            new() { AreaId = s.Bulk.Id, SourceZoneId = s.Legacy.Id, MappedEntityType = AreaMappedEntityType.Zone, TargetZoneId = s.Target.Id },
            new() { AreaId = s.Pick.Id, MappedEntityType = AreaMappedEntityType.Facility, FacilityId = s.Plant.Id },
        ], "tester")).Value;
        // the same pair again updates the row
        Assert.Equal(ids[1], (await zones.CreateOrUpdateAsync(s.Pick.Id, null, AreaMappedEntityType.Zone, null, s.Target.Id, "tester")).Value);
        parts = (await zones.GetPartitionsAsync()).Value;
        Assert.Equal([("Target", (string?)null), ("Target", null)], parts.Select(p => (p.TargetZoneName, p.FacilityName)));
        Assert.Equal(ids, parts.Select(p => p.MappingId!.Value));
        // rules: a pair no location carries, unknown source zone, target required, unknown mapping
        Assert.Equal("AreaZoneMapping.PartitionNotFound", (await zones.CreateOrUpdateAsync(s.Pick.Id, s.Legacy.Id, AreaMappedEntityType.Zone, null, s.Target.Id, "t")).FirstError.Code);
        Assert.Equal("AreaZoneMapping.SourceZoneNotFound", (await zones.CreateOrUpdateAsync(s.Pick.Id, 999, AreaMappedEntityType.Zone, null, s.Target.Id, "t")).FirstError.Code);
        Assert.Equal("AreaZoneMapping.TargetZoneIdRequired", (await zones.CreateOrUpdateAsync(s.Pick.Id, null, AreaMappedEntityType.Zone, null, null, "t")).FirstError.Code);
        Assert.Equal("AreaZoneMapping.UserRequired", (await zones.BulkCreateOrUpdateAsync([], "")).FirstError.Code);
        Assert.False((await zones.DeleteAsync(ids[0])).IsError);
        Assert.Equal("AreaZoneMapping.MappingNotFound", (await zones.DeleteAsync(ids[0])).FirstError.Code);
    }
}
