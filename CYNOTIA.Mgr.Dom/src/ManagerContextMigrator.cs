/*
 * Brings the database at the given connection string up to the latest EF Core migration, using a
 * one-off ManagerContext.
 */
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Mgr.Dom;

public static class ManagerContextMigrator
{
    public static void Migrate(string connectionString)
    {
        var optionsBuilder = new DbContextOptionsBuilder<ManagerContext>().UseSqlServer(connectionString);

        var ctx = new ManagerContext(optionsBuilder.Options);

        // Must be set before Migrate, because the timeout only applies to commands issued
        // afterwards.
        ctx.Database.SetCommandTimeout(TimeSpan.FromMinutes(10)); //give it some more time during migration process

        ctx.Database.Migrate();
    }
}
