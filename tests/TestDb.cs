using CYNOTIA.Mgr.Dom;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests;

/// <summary>ManagerContext on a SQLite in-memory database built by EnsureCreated. The first context owns the
/// open connection (the database lives until it is disposed); Second gives another context on the same database.</summary>
public static class TestDb
{
    public static ManagerContext Create()
    {
        var conn = new SqliteConnection("DataSource=:memory:");
        conn.Open();
        var ctx = new ManagerContext(new DbContextOptionsBuilder<ManagerContext>().UseSqlite(conn, contextOwnsConnection: true).Options);
        ctx.Database.EnsureCreated();
        return ctx;
    }

    public static ManagerContext Second(ManagerContext first) =>
        new(new DbContextOptionsBuilder<ManagerContext>().UseSqlite(first.Database.GetDbConnection()).Options);
}
