/*
 * Defines an Entity Framework Core context over one password-protected SQLite file that holds
 * AgentConfig rows keyed by Id. When no options are supplied, the file is looked up in the current
 * directory first and then in the install directory.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Ops.PrintAgent.Old.Domain.Entities;

namespace CYNOTIA.Ops.PrintAgent.Old.Domain;

/// <summary>Lightweight SQLite-backed configuration store.</summary>
public class ConfigContext : DbContext
{
    private const string _fileName = "8xgdw9a48u462zvyahgtj46bg.wps";
    private const string _fileKey = "<database-file-key>";

    /// <summary>Designtime constructor.</summary>
    public ConfigContext() { }

    /// <summary>Runtime constructor.</summary>
    public ConfigContext(DbContextOptions<ConfigContext> options) : base(options) { }

    /// <summary>Configuration entries.</summary>
    public DbSet<AgentConfig> AgentConfig => Set<AgentConfig>();

    /// <inheritdoc />
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Options that already name a provider skip this block, so the file lookup runs only when
        // nothing was configured, as with the parameterless constructor.
        if (!optionsBuilder.IsConfigured)
        {
            var connectionStringBuilder = new SqliteConnectionStringBuilder()
            {
                DataSource = AgentPaths.ResolveDataFile(_fileName),
                Password = _fileKey
            };
            optionsBuilder.UseSqlite(connectionStringBuilder.ToString());
        }
        base.OnConfiguring(optionsBuilder);
    }

    /// <inheritdoc />
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<AgentConfig>(entity => entity.HasKey(e => e.Id));
        base.OnModelCreating(modelBuilder);
    }
}
