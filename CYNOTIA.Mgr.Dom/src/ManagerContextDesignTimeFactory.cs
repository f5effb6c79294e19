/*
 * Builds a SQL Server-backed ManagerContext for EF Core design-time tools such as migrations.
 * CreateDbContext uses a connection string from the tool arguments when one is given, and
 * otherwise falls back to a local database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace CYNOTIA.Mgr.Dom;

public class ManagerContextDesignTimeFactory : IDesignTimeDbContextFactory<ManagerContext>
{
    private const string _defaultCtxString = "Server=(localdb)\\mssqllocaldb;Database=CynotiaMgrDesignTime;Trusted_Connection=True;";

    public ManagerContext CreateDbContext(string[] args)
    {
        // For example, args ["-c", "Server=x"] use "Server=x", while empty args, or a lone "-c",
        // fall back to the constant.
        var ctxString = ParseConnectionString(args) ?? _defaultCtxString;
        var optionsBuilder = new DbContextOptionsBuilder<ManagerContext>().UseSqlServer(ctxString);
        return new(optionsBuilder.Options);
    }

    /// <summary>
    /// Returns the token after the first "--connection" or "-c" that has one, matched exactly and
    /// case-sensitively. A flag in last position is passed over, and if nothing matches the result
    /// is null.
    /// </summary>
    private static string? ParseConnectionString(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--connection" || args[i] == "-c")
            {
                if (i + 1 < args.Length)
                {
                    return args[i + 1];
                }
            }
        }
        return null;
    }
}
