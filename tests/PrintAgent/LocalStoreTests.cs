using CYNOTIA.Ops.PrintAgent.Old.Domain;
using CYNOTIA.Ops.PrintAgent.Old.Domain.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.PrintAgent;

// J5: the print agent's configuration and history stores on temporary SQLite files.
// The designtime constructors (no options) open a fixed file with a Password, which needs an
// encrypting SQLite build (SQLCipher); that path is not run here.
public sealed class LocalStoreTests : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so each test gets its own folder and files with the
    /// same name in different tests never meet.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("cynotia-agent-").FullName;

    /// <summary>
    /// Removes the folder and every database file in it, including any WAL side files.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Pooling=False lets the file really close when a context's connection closes, so each reopen
    /// reads from disk and Dispose can delete the folder.
    /// </summary>
    private DbContextOptions<T> Options<T>(string file) where T : DbContext =>
        new DbContextOptionsBuilder<T>().UseSqlite($"Data Source={Path.Combine(_dir, file)};Pooling=False").Options;

    private static async Task<List<string>> QueryAsync(DbContext context, string sql)
    {
        var connection = context.Database.GetDbConnection();
        // The connection is opened through the context so EF knows it is open;
        // CloseConnectionAsync in finally returns it to the closed state before the context is
        // used again.
        await context.Database.OpenConnectionAsync();
        try
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = await command.ExecuteReaderAsync();
            var values = new List<string>();
            while (await reader.ReadAsync())
            {
                // Only the first column is read, and as text; every query passed in returns a name
                // or a mode string.
                values.Add(reader.GetString(0));
            }
            return values;
        }
        finally
        {
            await context.Database.CloseConnectionAsync();
        }
    }

    // Every string is set: with <Nullable>enable</Nullable> in Directory.Build.props EF maps the
    // entities' unannotated strings as NOT NULL, and the constructors leave some of them null.
    private static PrintBatchLine Line(int messageId, int attempt) => new()
    {
        PrintMessageId = messageId, Attempt = attempt, ReferenceNumber = $"SO-{messageId}", Pipeline = "raw",
        FailureReason = "", ReportFailureReason = "",
    };

    /// <summary>
    /// The lines become the batch's collection, so adding the batch inserts them with it.
    /// </summary>
    private static PrintBatch Batch(string number, params PrintBatchLine[] lines) => new()
    {
        BatchNumber = number, SourceBatchName = number, Lines = lines.ToList(),
    };

    [Fact]
    public async Task Config_store_is_created_on_a_new_file_and_keeps_settings()
    {
        var options = Options<ConfigContext>("config.wps");
        bool repaired = false;
        await using (var context = new ConfigContext(options))
        {
            // The callback sets repaired if it is ever invoked; the assignment's value, true, is
            // what the returned Task carries.
            await LocalStoreSchema.EnsureUpToDateAsync(context, (_, _) => Task.FromResult(repaired = true));
            context.AgentConfig.Add(new AgentConfig { HostUrl = "https://wms", StationId = 4, MSVCRegex = "", PullInterval = 30, UseDeduplication = true });
            await context.SaveChangesAsync();
        }

        await using (var context = new ConfigContext(options))
        {
            AgentConfig config = await context.AgentConfig.SingleAsync();
            Assert.Equal(("https://wms", 4, 30, true), (config.HostUrl, config.StationId, config.PullInterval, config.UseDeduplication));
            Assert.Equal(["wal"], await QueryAsync(context, "PRAGMA journal_mode;"));
        }
        Assert.False(repaired); // a freshly created file has nothing to repair
    }

    [Fact]
    public async Task Older_history_file_gets_missing_columns_numbered_attempts_and_current_indexes()
    {
        var options = Options<PrintHistoryContext>("history.wpd");
        await using (var context = new PrintHistoryContext(options))
        {
            // The current schema is created first so rows can be saved before the file is turned
            // into an older one.
            await context.Database.EnsureCreatedAsync();
            // Message 7 gets attempts 10 and 11 and message 8 gets attempt 10; dropping Attempt
            // loses these values, so the upgrade must number the attempts again from the row
            // order.
            context.PrintBatches.Add(Batch("B-1", Line(7, 10), Line(8, 10), Line(7, 11)));
            await context.SaveChangesAsync();
            // Turn the file into an older one: no Attempt, ClaimedUtc or SettledUtc, plus a column and index since removed.
            await context.Database.ExecuteSqlRawAsync("""
                DROP INDEX "IX_PrintBatchLines_PrintMessageId_Attempt";
                ALTER TABLE "PrintBatchLines" DROP COLUMN "Attempt";
                ALTER TABLE "PrintBatchLines" DROP COLUMN "ClaimedUtc";
                ALTER TABLE "PrintBatchLines" DROP COLUMN "SettledUtc";
                ALTER TABLE "PrintBatchLines" ADD COLUMN "Legacy" TEXT NOT NULL DEFAULT 'x';
                CREATE INDEX "IX_PrintBatchLines_Legacy" ON "PrintBatchLines" ("Legacy");
                """);
        }

        await using (var context = new PrintHistoryContext(options))
        {
            // The upgrade runs twice on the same file: the second pass must find nothing left to
            // change and must not fail.
            await LocalStoreSchema.EnsureUpToDateAsync(context, PrintHistoryContext.RepairAsync);
            await LocalStoreSchema.EnsureUpToDateAsync(context, PrintHistoryContext.RepairAsync);
        }

        await using (var context = new PrintHistoryContext(options))
        {
            List<PrintBatchLine> lines = await context.PrintBatchLines.OrderBy(l => l.Id).ToListAsync();
            // Attempts are numbered per message in Id order: message 7 gets 1 and then 2, and
            // message 8 gets 1, whatever the values were before.
            Assert.Equal([(7, 1), (8, 1), (7, 2)], lines.Select(l => (l.PrintMessageId, l.Attempt)));
            // The restored columns come back with defaults: ClaimedUtc is DateTime.MinValue and
            // SettledUtc is null.
            Assert.All(lines, l => Assert.Equal((DateTime.MinValue, (DateTime?)null), (l.ClaimedUtc, l.SettledUtc)));

            // The column added by hand is gone, and so is its index (checked below), while the
            // current index on message and attempt is back.
            Assert.DoesNotContain("Legacy", await QueryAsync(context, "SELECT name FROM pragma_table_info('PrintBatchLines');"));
            List<string> indexes = await QueryAsync(context, "SELECT name FROM pragma_index_list('PrintBatchLines');");
            Assert.DoesNotContain("IX_PrintBatchLines_Legacy", indexes);
            Assert.Contains("IX_PrintBatchLines_PrintMessageId_Attempt", indexes);

            PrintBatch batch = await context.PrintBatches.SingleAsync();
            batch.Lines.Add(Line(9, 1));
            await context.SaveChangesAsync(); // inserts work without the dropped NOT NULL column
            batch.Lines.Add(Line(7, 2));
            // Message 7 already has attempt 2, so the rebuilt unique index on message and attempt
            // rejects a second one.
            await Assert.ThrowsAsync<DbUpdateException>(() => context.SaveChangesAsync());
        }
    }

    [Fact]
    public async Task History_keeps_batch_numbers_unique_and_deletes_lines_with_their_batch()
    {
        var options = Options<PrintHistoryContext>("history.wpd");
        await using (var context = new PrintHistoryContext(options))
        {
            // The overload without a repair callback is used here, since a new file has nothing to
            // repair.
            await LocalStoreSchema.EnsureUpToDateAsync(context);
            context.PrintBatches.Add(Batch("B-1", Line(1, 1), Line(2, 1)));
            await context.SaveChangesAsync();
            context.PrintBatches.Add(Batch("B-1"));
            // A second batch with the same number breaks the unique index on the batch number.
            await Assert.ThrowsAsync<DbUpdateException>(() => context.SaveChangesAsync());
        }

        await using (var context = new PrintHistoryContext(options))
        {
            // ExecuteDeleteAsync sends one DELETE without loading any entities, so the lines can
            // only go because the database itself cascades the delete from the batch to its lines.
            await context.PrintBatches.Where(b => b.BatchNumber == "B-1").ExecuteDeleteAsync();
            Assert.Equal(0, await context.PrintBatchLines.CountAsync());
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Agent_paths_prefer_the_working_folder_over_the_install_folder(bool directory)
    {
        // The name is random so that no real file or folder in either directory can match it.
        string name = "agent-paths-" + Guid.NewGuid().ToString("N");
        Func<string, string> resolve = directory ? AgentPaths.ResolveDataDirectory : AgentPaths.ResolveDataFile;
        string local = Path.Combine(Environment.CurrentDirectory, name);

        // While nothing of that name exists in the working directory, the path resolves into the
        // install directory.
        Assert.Equal(Path.Combine(AgentPaths.InstallDirectory, name), resolve(name));
        if (directory) Directory.CreateDirectory(local); else File.WriteAllText(local, "");
        try
        {
            // Once the entry exists in the working directory, that path is used instead.
            Assert.Equal(local, resolve(name));
        }
        finally
        {
            // Cleanup runs in finally so that a failed assertion does not leave the entry behind
            // for later runs.
            if (directory) Directory.Delete(local); else File.Delete(local);
        }
    }
}
