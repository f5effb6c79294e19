using CYNOTIA.Mgr.Dom;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Domain;

public class ManagerContextTests
{
    [Fact]
    public void Schema_is_created_on_sqlite()
    {
        using var conn = new SqliteConnection("DataSource=:memory:");
        conn.Open();
        using var ctx = new ManagerContext(new DbContextOptionsBuilder<ManagerContext>().UseSqlite(conn).Options);
        ctx.Database.EnsureCreated();
    }
}
