using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;
using CYNOTIA.Mgr.Services.Search;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Reports;

/// <summary>
/// The search and reporting services as a caller builds them, on ManagerContext over SQLite in memory.
/// </summary>
public sealed class ReportsHost : IDisposable
{
    public ManagerContext Db { get; } = TestDb.Create();
    public ServiceProvider Provider { get; }

    public ReportsHost()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton(Db);
        services.AddScoped<ILocationService, LocationService>();
        services.AddScoped<ISearchService, SearchService>();
        // Every tracker source the services assembly ships, as the host hands them to the resolver.
        foreach (var source in typeof(IPickPackTrackerSource).Assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false } && t.IsAssignableTo(typeof(IPickPackTrackerSource))))
            services.AddScoped(typeof(IPickPackTrackerSource), source);
        services.AddScoped<IPickPackTrackerLaborSource, PickPackTrackerLaborSource>();
        services.AddScoped<IPickPackTrackerSourceResolver, PickPackTrackerSourceResolver>();
        services.AddScoped<IPickPackTrackerService, PickPackTrackerService>();
        Provider = services.BuildServiceProvider();
    }

    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    /// <summary>Saves rows a caller's earlier work would have left (required text left null is stored empty), then forgets them.</summary>
    public void Seed(params object[] entities)
    {
        Db.AddRange(entities);
        foreach (var entry in Db.ChangeTracker.Entries())
            foreach (var p in entry.Properties.Where(p => p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null))
                p.CurrentValue = string.Empty;
        Db.SaveChanges();
        Db.ChangeTracker.Clear();
    }

    public void Dispose()
    {
        Provider.Dispose();
        Db.Dispose();
    }
}
