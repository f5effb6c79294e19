/*
 * Builds the services as a caller wires them over SQLite in memory and hands them out from one
 * scope, so every Get shares the same ManagerContext and scoped services. Seed stores rows and
 * clears the change tracker so later reads come from the database. Dispose tears everything down.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Devices;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.HistoryLogs;
using CYNOTIA.Mgr.Services.Integrations;
using CYNOTIA.Mgr.Services.SystemTriggers;
using CYNOTIA.Mgr.Services.UserGroups;
using CYNOTIA.Mgr.Services.Users;
using ErrorOr;
using Mediator;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>The services as a caller builds them, on SQLite in memory.</summary>
internal sealed class CallerHost : IDisposable
{
    /// <summary>
    /// Opened in the constructor and held for the host's life, because an in-memory SQLite database
    /// exists only while a connection to it stays open.
    /// </summary>
    private readonly SqliteConnection _connection = new("DataSource=:memory:");
    private readonly ServiceProvider _provider;
    private readonly IServiceScope _scope;

    /// <summary>
    /// The folder name is unique per host, which keeps each host's blob files apart.
    /// </summary>
    public string BlobFolder { get; } = Path.Combine(Path.GetTempPath(), "blobs-" + Guid.NewGuid());

    public CallerHost()
    {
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
        // EnsureCreated builds the schema from the model once the container exists.
        Db.Database.EnsureCreated();
    }

    public ManagerContext Db => Get<ManagerContext>();
    public T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>Stores rows (required text left null as empty), then untracks them.</summary>
    public void Seed(params object[] entities)
    {
        Db.AddRange(entities);
        // Required string properties still null are set to empty so SaveChanges does not reject
        // them.
        foreach (var p in Db.ChangeTracker.Entries().SelectMany(e => e.Properties))
        {
            if (p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null)
                p.CurrentValue = string.Empty;
        }
        Db.SaveChanges();
        Db.ChangeTracker.Clear();
    }

    /// <summary>
    /// Shorthand for the first error's type, used on failed results.
    /// </summary>
    public static ErrorType Err<T>(ErrorOr<T> result) => result.FirstError.Type;

    public void Dispose()
    {
        // The scope goes first so the context it owns is disposed before the provider. Closing the
        // connection last drops the database, and then the blob folder is removed with its
        // contents.
        _scope.Dispose();
        _provider.Dispose();
        _connection.Dispose();
        if (Directory.Exists(BlobFolder)) Directory.Delete(BlobFolder, true);
    }
}
