using System.Data;

using System.Text.RegularExpressions;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

namespace CYNOTIA.Ops.PrintAgent.Old.Domain;

/// <summary>
/// Ensures local SQLite schemas match the current EF models without requiring an upgrader
/// to remember manual steps. Fresh databases are created from the model; existing databases
/// receive missing tables, columns, and indexes before they are consumed by the application.
/// </summary>
public static partial class LocalStoreSchema
{
    [GeneratedRegex(@"^CREATE\s+TABLE\s+", RegexOptions.IgnoreCase)]
    private static partial Regex CreateTablePattern();

    [GeneratedRegex(@"^CREATE\s+(UNIQUE\s+)?INDEX\s+", RegexOptions.IgnoreCase)]
    private static partial Regex CreateIndexPattern();

    /// <summary>Creates absent schema objects and repairs missing columns in an existing database.</summary>
    /// <param name="context">Context attached to the database to initialize.</param>
    /// <param name="repair">Optional data repair executed after missing columns are added.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public static async Task EnsureUpToDateAsync(DbContext context, Func<DbContext, CancellationToken, Task>? repair = null,
                                                 CancellationToken cancellationToken = default)
    {
        // WAL mode is stored in the database file itself, so reapplying it on each call keeps the
        // setting in place.
        await context.Database.ExecuteSqlRawAsync("PRAGMA journal_mode=WAL;", cancellationToken).ConfigureAwait(false);

        // EnsureCreatedAsync cannot add objects later introduced by a new model version, so it
        // creates a missing database first and then each absent object is added incrementally.
        if (await context.Database.EnsureCreatedAsync(cancellationToken).ConfigureAwait(false))
            return;

        // Columns are added first so the repair delegate can read and write any newly added
        // column, such as a backfilled counter.
        await AddMissingColumnsAsync(context, cancellationToken).ConfigureAwait(false);

        if (repair is not null)
            await repair(context, cancellationToken).ConfigureAwait(false);

        // Indexes are dropped before columns because SQLite refuses to drop a column that an index
        // still uses.
        await DropObsoleteIndexesAsync(context, cancellationToken).ConfigureAwait(false);
        // This step runs after the repair so that new unique indexes are built over data that has
        // already been corrected. A unique index over rows that still share a default value would
        // fail.
        await AddMissingTablesAsync(context, cancellationToken).ConfigureAwait(false);
        await DropObsoleteColumnsAsync(context, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Replays the provider's full create script with each CREATE TABLE and CREATE [UNIQUE] INDEX
    /// rewritten to its IF NOT EXISTS form, so only absent objects are created. For example, CREATE
    /// UNIQUE INDEX "IX_A" ON ... becomes CREATE UNIQUE INDEX IF NOT EXISTS "IX_A" ON ....
    /// Statements that do not start with CREATE are skipped.
    /// </summary>
    private static async Task AddMissingTablesAsync(DbContext context, CancellationToken cancellationToken)
    {
        var databaseCreator = context.GetService<IRelationalDatabaseCreator>();
        var script = databaseCreator.GenerateCreateScript();

        // TrimEntries strips leading whitespace so the start-anchored patterns can match the
        // keyword at the beginning of each statement.
        foreach (var statement in script.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var safeStatement = CreateTablePattern().Replace(statement, "CREATE TABLE IF NOT EXISTS ");
            safeStatement = CreateIndexPattern().Replace(safeStatement, "CREATE $1INDEX IF NOT EXISTS ");

            if (safeStatement.StartsWith("CREATE", StringComparison.OrdinalIgnoreCase))
                await context.Database.ExecuteSqlRawAsync(safeStatement, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Compares each mapped table's properties with its live column list and issues one ALTER TABLE
    /// ADD COLUMN for each absent column. A table that reports no columns does not exist yet and is
    /// left for AddMissingTablesAsync.
    /// </summary>
    private static async Task AddMissingColumnsAsync(DbContext context, CancellationToken cancellationToken)
    {
        foreach (var entityType in context.Model.GetEntityTypes())
        {
            var tableName = entityType.GetTableName();
            if (string.IsNullOrWhiteSpace(tableName))
                continue;

            var existingColumns = await ReadPragmaNamesAsync(context, "table_info", tableName, cancellationToken).ConfigureAwait(false);
            if (existingColumns.Count == 0)
                continue;

            foreach (var property in entityType.GetProperties())
            {
                var columnName = property.GetColumnName();
                if (string.IsNullOrWhiteSpace(columnName) || existingColumns.Contains(columnName))
                    continue;

                var columnType = property.GetColumnType() ?? "TEXT";
                // SQLite accepts an added NOT NULL column only when it has a non-null default. For
                // example, a non-nullable int property gets NOT NULL DEFAULT 0, so every existing
                // row reads 0.
                var nullability = property.IsNullable ? string.Empty : " NOT NULL DEFAULT " + GetDefaultLiteral(property.ClrType);
                await context.Database.ExecuteSqlRawAsync($"ALTER TABLE \"{tableName}\" ADD COLUMN \"{columnName}\" {columnType}{nullability};",
                                                          cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Removes each live column whose name, compared case-insensitively, matches no mapped property
    /// of the entity's table.
    /// </summary>
    private static async Task DropObsoleteColumnsAsync(DbContext context, CancellationToken cancellationToken)
    {
        foreach (var entityType in context.Model.GetEntityTypes())
        {
            var tableName = entityType.GetTableName();
            if (string.IsNullOrWhiteSpace(tableName))
                continue;

            var expected = entityType.GetProperties()
                                     .Select(p => p.GetColumnName())
                                     .Where(name => !string.IsNullOrWhiteSpace(name))
                                     .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var existing = await ReadPragmaNamesAsync(context, "table_info", tableName, cancellationToken).ConfigureAwait(false);
            foreach (var obsoleteColumn in existing.Where(name => !expected.Contains(name)))
            {
                // An obsolete NOT NULL column would otherwise break inserts that no longer supply it.
                await context.Database
                             .ExecuteSqlRawAsync($"ALTER TABLE \"{tableName}\" DROP COLUMN \"{obsoleteColumn}\";", cancellationToken)
                             .ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Drops the live indexes on each mapped table whose names are not among the model's index
    /// database names.
    /// </summary>
    private static async Task DropObsoleteIndexesAsync(DbContext context, CancellationToken cancellationToken)
    {
        foreach (var entityType in context.Model.GetEntityTypes())
        {
            var tableName = entityType.GetTableName();
            if (string.IsNullOrWhiteSpace(tableName))
                continue;

            var expected = entityType.GetIndexes()
                                     .Select(i => i.GetDatabaseName())
                                     .Where(name => !string.IsNullOrWhiteSpace(name))
                                     .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var existing = await ReadPragmaNamesAsync(context, "index_list", tableName, cancellationToken).ConfigureAwait(false);
            foreach (var obsoleteIndex in existing.Where(name => !expected.Contains(name)))
            {
                // Names starting with sqlite_ belong to indexes that SQLite creates for primary
                // key and UNIQUE constraints, and DROP INDEX cannot remove them.
                if (obsoleteIndex.StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase))
                    continue;

                await context.Database
                             .ExecuteSqlRawAsync("DROP INDEX IF EXISTS \"" + obsoleteIndex + "\";", cancellationToken)
                             .ConfigureAwait(false);
            }
        }
    }

    private static async Task<List<string>> ReadPragmaNamesAsync(DbContext context, string pragma, string tableName,
                                                                 CancellationToken cancellationToken)
    {
        var names = new List<string>();

        var connection = context.Database.GetDbConnection();
        // Opening through the context keeps EF's own open count balanced with the
        // CloseConnectionAsync in finally, which runs even if reading fails.
        await context.Database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            using var command = connection.CreateCommand();
            command.CommandText = $"PRAGMA {pragma}(\"{tableName}\");";

            using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                names.Add(reader.GetString(1));
        }
        finally
        {
            await context.Database.CloseConnectionAsync().ConfigureAwait(false);
        }

        return names;
    }

    /// <summary>
    /// Maps a CLR type to the SQL literal used as the DEFAULT of an added NOT NULL column. Bool,
    /// enums and numeric types get zero, DateTime and DateTimeOffset get the year-one timestamp,
    /// and strings and any other type, such as Guid, get an empty string.
    /// </summary>
    private static string GetDefaultLiteral(Type clrType)
    {
        var type = Nullable.GetUnderlyingType(clrType) ?? clrType;

        if (type == typeof(bool))
            return "0";

        if (type == typeof(string))
            return "''";

        if (type.IsEnum)
            return "0";

        if (type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long) ||
            type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            return "0";

        if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
            return "'0001-01-01 00:00:00'";

        return "''";
    }
}
