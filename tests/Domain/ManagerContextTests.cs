using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Migrations;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using System.Text.RegularExpressions;

namespace CYNOTIA.Tests.Domain;

// J6: the schema built from the configurations, on SQLite in memory (TestDb). The sets mapped with ToView
// (Configuration/SqlViews) are not created by EnsureCreated - their views are T-SQL in the SQL Server migrations -
// so querying them on SQLite fails with "no such table"; they are not tested here.
// J7: ManagerContextDesignTimeFactory's argument parsing. ManagerContextMigrator.Migrate needs SQL Server: not tested.
public class ManagerContextTests
{
    // Orders map every string column NOT NULL (non-nullable reference types).
    private static T NewOrder<T>(string number) where T : Order, new() => new()
    {
        OrderNumber = number, ClientOrderNumber = "", Notes = "", ExternalId = "", ExternalSystem = "",
        Barcode = "", CustomField1 = "", CustomField2 = "", CustomField3 = "", CustomField4 = "",
    };

    [Fact]
    public void Graph_saves_and_reloads_through_configured_relations()
    {
        using var ctx = TestDb.Create();
        var facility = new Facility { Name = "F1" };
        var zone = new Zone { Name = "Z1", Facility = facility };
        var location = new Location { Name = "L1", DisplayName = "L1", Zone = zone, Facility = facility };
        var item = new ItemMaster { ItemNumber = "SKU1", UnitCost = 1.25m, HomeLocation = location };
        ctx.Inventories.Add(new Inventory { ItemMaster = item, Location = location, Quantity = 7 });

        var category = new ZoneCategory { Name = "Fast", Description = "", Zones = { zone } };
        var allocation = new AllocationInventoryAutoProcess { Name = "Auto", Description = "", OrderAge = new(0.4, 2) };
        allocation.ZonePreferences.Add(new() { ZoneCategory = category, Score = new(0.5, 1.5), Mode = ZoneInclusionMode.Preferred });
        var process = new WorkOrderProcess
        {
            Name = "WO", Description = "", BgColor = "#000000", FgColor = "#ffffff",
            PickingProcess = new PickingProcess { Name = "Pick" }, AllocationProcess = allocation,
        };
        var workOrder = NewOrder<WorkOrder>("WO-1");
        workOrder.Facility = facility;
        workOrder.OrderProcess = process;
        ctx.Orders.AddRange(workOrder, NewOrder<SalesOrder>("SO-1"));
        ctx.SaveChanges();

        using var fresh = TestDb.Second(ctx);
        var inv = fresh.Inventories.Include(i => i.ItemMaster).ThenInclude(i => i.HomeLocation)
            .Include(i => i.Location).ThenInclude(l => l!.Zone).ThenInclude(z => z!.Facility).Single();
        Assert.Equal((7, "SKU1", 1.25m), (inv.Quantity, inv.ItemMaster.ItemNumber, inv.ItemMaster.UnitCost));
        Assert.Same(inv.Location, inv.ItemMaster.HomeLocation);
        Assert.Equal(("Z1", "F1"), (inv.Location!.Zone!.Name, inv.Location.Zone.Facility.Name));
        Assert.Equal(inv.Location.Zone.FacilityId, inv.Location.FacilityId);

        var orders = fresh.Orders.Include(o => o.OrderProcess).ThenInclude(p => p.AllocationProcess)
            .ThenInclude(a => a.ZonePreferences).ThenInclude(z => z.ZoneCategory).ThenInclude(c => c.Zones)
            .OrderBy(o => o.OrderNumber).ToList();
        Assert.IsType<SalesOrder>(orders[0]);
        var wo = Assert.IsType<WorkOrder>(orders[1]);
        Assert.Equal(inv.Location.FacilityId, wo.FacilityId);
        Assert.IsType<WorkOrderProcess>(wo.OrderProcess);
        var auto = Assert.IsType<AllocationInventoryAutoProcess>(wo.OrderProcess.AllocationProcess);
        Assert.Equal((0.4, 2.0), (auto.OrderAge.Weight, auto.OrderAge.Multiplier));
        Assert.Null(auto.ItemValue);
        var pref = Assert.Single(auto.ZonePreferences);
        Assert.Equal((0.5, 1.5), (pref.Score!.Weight, pref.Score.Multiplier));
        Assert.Equal("Z1", Assert.Single(pref.ZoneCategory.Zones).Name);
    }

    // Unique indexes the configurations declare; the order number is unique across all order types.
    public static TheoryData<string, Func<object>, Func<object>> Duplicates => new()
    {
        { "Facilities.Name", () => new Facility { Name = "dup" }, () => new Facility { Name = "dup" } },
        { "Locations.Name", () => new Location { Name = "dup", DisplayName = "" }, () => new Location { Name = "dup", DisplayName = "" } },
        { "ItemMasters.ItemNumber", () => new ItemMaster { ItemNumber = "dup" }, () => new ItemMaster { ItemNumber = "dup" } },
        { "Orders.OrderNumber", () => NewOrder<SalesOrder>("dup"), () => NewOrder<WorkOrder>("dup") },
    };

    [Theory]
    [MemberData(nameof(Duplicates))]
    public void Duplicate_of_a_unique_index_is_rejected(string column, Func<object> first, Func<object> second)
    {
        using var ctx = TestDb.Create();
        ctx.Add(first());
        ctx.SaveChanges();
        using var other = TestDb.Second(ctx);
        other.Add(second());
        var ex = Assert.Throws<DbUpdateException>(() => other.SaveChanges());
        Assert.Contains($"UNIQUE constraint failed: {column}", ex.InnerException!.Message);
    }

    // The SQL Server provider rewrites the string (Data Source=..., Application Name=...), so the database name is compared.
    [Theory]
    [InlineData(new string[0], "CynotiaMgrDesignTime")]
    [InlineData(new[] { "--connection", "Database=a" }, "a")]
    [InlineData(new[] { "x", "-c", "Database=b", "--connection", "Database=c" }, "b")]
    [InlineData(new[] { "-c" }, "CynotiaMgrDesignTime")]
    [InlineData(new[] { "--Connection", "Database=d" }, "CynotiaMgrDesignTime")]
    public void Design_time_factory_reads_connection_flag_or_falls_back(string[] args, string database)
    {
        using var ctx = new ManagerContextDesignTimeFactory().CreateDbContext(args);
        Assert.Equal(database, new SqlConnectionStringBuilder(ctx.Database.GetConnectionString()).InitialCatalog);
    }

    // A migration's Sql text is SQL Server's and does not run here; the order of its statements is read from the operations.
    // CREATE VIEW checks that the functions it calls exist, so Down must re-create the function Up dropped before the view.
    [Fact]
    public void BatchBuildViewUpdate_down_creates_the_function_before_the_view_that_calls_it()
    {
        var sql = string.Join("\n", new BatchBuildViewUpdate().DownOperations.OfType<SqlOperation>().Select(o => o.Sql));
        var function = sql.IndexOf("CREATE FUNCTION [dbo].[fn_OrderDetailsSummary_batch]", StringComparison.Ordinal);
        Assert.InRange(function, 0, sql.IndexOf("CREATE VIEW [dbo].[BatchBuildView]", StringComparison.Ordinal));
    }

    // BatchView's PackedVerified: IsPackedOrVerified is the order header's flag, repeated on each line of the order. The
    // expression is taken from Up's and Down's text and run on SQLite over a batch whose first order has two lines.
    [Theory]
    [InlineData(1, 1L)]
    [InlineData(0, 0L)]
    public void BatchGrids_migration_marks_a_batch_packed_only_when_every_order_is(int secondOrderPacked, long expected)
    {
        var migration = new BatchGridsPickProgressAndBooleanFilterFields();
        foreach (var operations in new[] { migration.UpOperations, migration.DownOperations })
        {
            var sql = string.Join("\n", operations.OfType<SqlOperation>().Select(o => o.Sql));
            var packed = Regex.Match(sql, @",(CASE WHEN .*IsPackedOrVerified.*) as PackedVerified").Groups[1].Value;
            using var conn = new SqliteConnection("DataSource=:memory:");
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = $"SELECT {packed} FROM (SELECT 1 AS OrderHeaderId, 1 AS IsPackedOrVerified UNION ALL SELECT 1, 1 UNION ALL SELECT 2, {secondOrderPacked})";
            Assert.Equal(expected, cmd.ExecuteScalar());
        }
    }
}
