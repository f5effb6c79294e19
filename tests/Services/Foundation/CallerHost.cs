using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Devices;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.HistoryLogs;
using CYNOTIA.Mgr.Services.Integrations;
using CYNOTIA.Mgr.Services.SystemTriggers;
using CYNOTIA.Mgr.Services.UserGroups;
using CYNOTIA.Mgr.Services.Users;
using Mediator;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>
/// Builds the settings, user, device, document, history, trigger and integration services the way
/// a caller does: ManagerContext on an open SQLite in-memory connection (EnsureCreated), logging,
/// the generated mediator, the services, the device licence stand-in and a blob store in a
/// temporary folder.
/// </summary>
internal sealed class CallerHost : IDisposable
{
    private readonly SqliteConnection _connection;
    private readonly ServiceProvider _provider;
    private readonly IServiceScope _scope;

    public string BlobFolder { get; } = Path.Combine(Path.GetTempPath(), "cynotia-blobs-" + Guid.NewGuid().ToString("N"));

    public CallerHost()
    {
        _connection = new SqliteConnection("DataSource=:memory:");
        _connection.Open();

        var services = new ServiceCollection();
        services.AddDbContext<ManagerContext>(o => o.UseSqlite(_connection));
        services.AddLogging();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<IAppSettingsService, AppSettingsService>();
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IUserUpdateService, UserUpdateService>();
        services.AddScoped<IUserGroupService, UserGroupService>();
        services.AddSingleton<IDeviceLicenseSource, DeviceLicenseSource>();
        services.AddScoped<IDeviceService, DeviceService>();
        services.AddSingleton<IDocumentBlobStore>(new DocumentBlobStore(BlobFolder));
        services.AddScoped<IDocumentService, DocumentService>();
        services.AddScoped<IHistoryLogService, HistoryLogService>();
        services.AddScoped<ISystemTriggerService, SystemTriggerService>();
        services.AddScoped<IIntegrationService, IntegrationService>();
        services.AddScoped<IIntegrationProvisioningService, IntegrationProvisioningService>();

        _provider = services.BuildServiceProvider();
        _scope = _provider.CreateScope();
        Db.Database.EnsureCreated();
    }

    public ManagerContext Db => Get<ManagerContext>();

    public T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Saves rows a caller's earlier work would have left, then forgets them so services reload.
    /// Required text columns the rows leave null are stored empty.
    /// </summary>
    public void Seed(params object[] entities)
    {
        Db.AddRange(entities);
        foreach (var entry in Db.ChangeTracker.Entries())
        {
            foreach (var property in entry.Properties.Where(p => p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null))
            {
                property.CurrentValue = string.Empty;
            }
        }
        Db.SaveChanges();
        Db.ChangeTracker.Clear();
    }

    public void Dispose()
    {
        _scope.Dispose();
        _provider.Dispose();
        _connection.Dispose();
        if (Directory.Exists(BlobFolder))
        {
            Directory.Delete(BlobFolder, true);
        }
    }
}
