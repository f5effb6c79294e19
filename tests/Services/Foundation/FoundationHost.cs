using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.Amr;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.ExternalLinks;
using CYNOTIA.Mgr.Services.Facilities.Core;
using CYNOTIA.Mgr.Services.Facilities.Create;
using CYNOTIA.Mgr.Services.Facilities.Create.Models;
using CYNOTIA.Mgr.Services.Facilities.Update;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Locations.Create;
using CYNOTIA.Mgr.Services.ReasonCodes;
using CYNOTIA.Mgr.Services.Tags;
using CYNOTIA.Mgr.Services.ZoneCategories;
using CYNOTIA.Mgr.Services.Zones.Core;
using CYNOTIA.Mgr.Services.Zones.Create;
using CYNOTIA.Mgr.Services.Zones.Update;
using ErrorOr;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>
/// The foundation services built as a caller builds them: ManagerContext registered with AddDbContext on
/// an open SQLite in-memory connection (schema by EnsureCreated), services resolved from one scope. None
/// of these services publishes events, so no mediator is registered. All of them work through EF LINQ, so
/// everything they do runs on SQLite (no SQL view, stored procedure or T-SQL is involved).
/// </summary>
internal sealed class FoundationHost : IDisposable
{
    private readonly SqliteConnection _conn = new("DataSource=:memory:");
    private readonly ServiceProvider _root;
    private readonly IServiceScope _scope;

    public FoundationHost()
    {
        _conn.Open();
        _root = new ServiceCollection()
            .AddLogging()
            .AddDbContext<ManagerContext>(o => o.UseSqlite(_conn))
            .AddScoped<IFacilityService, FacilityService>()
            .AddScoped<IFacilityCreateService, FacilityCreateService>()
            .AddScoped<IFacilityUpdateService, FacilityUpdateService>()
            .AddScoped<IZoneService, ZoneService>()
            .AddScoped<IZoneCreateService, ZoneCreateService>()
            .AddScoped<IZoneUpdateService, ZoneUpdateService>()
            .AddScoped<IZoneCategoryService, ZoneCategoryService>()
            .AddScoped<ILocationService, LocationService>()
            .AddScoped<ILocationCreateService, LocationCreateService>()
            .AddScoped<ILocationUpdateService, LocationUpdateService>()
            .AddScoped<IClientService, ClientService>()
            .AddScoped<IReasonCodeService, ReasonCodeService>()
            .AddScoped<ITagService, TagService>()
            .AddScoped<IExternalLinkService, ExternalLinkService>()
            .AddScoped<IAmrService, AmrService>()
            .BuildServiceProvider(validateScopes: true);
        _scope = _root.CreateScope();
        Db.Database.EnsureCreated();
    }

    public ManagerContext Db => Get<ManagerContext>();

    public T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>A second context on the same database, to read what was saved.</summary>
    public ManagerContext Fresh() => new(new DbContextOptionsBuilder<ManagerContext>().UseSqlite(_conn).Options);

    public async Task<Guid> FacilityAsync(string name) =>
        (await Get<IFacilityCreateService>().CreateAsync(new CreateFacilityWithIds { Name = name }, "tester")).Value;

    public void Dispose()
    {
        _scope.Dispose();
        _root.Dispose();
        _conn.Dispose();
    }
}

internal static class ErrorAssert
{
    public static void Fails<T>(ErrorOr<T> result, string code) =>
        Assert.Equal(code, Assert.Single(result.Errors).Code);
}
