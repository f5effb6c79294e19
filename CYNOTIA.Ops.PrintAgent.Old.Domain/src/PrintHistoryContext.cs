/*
 * Defines a password-protected SQLite context that holds print batches and their per-message
 * lines, and deleting a batch deletes its lines. RepairAsync backfills an attempt number on lines
 * that still carry zero, so the unique index on message and attempt can be built.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Ops.PrintAgent.Old.Domain.Entities;

namespace CYNOTIA.Ops.PrintAgent.Old.Domain;

/// <summary>SQLite-backed durable history for print batches and their messages.</summary>
public class PrintHistoryContext : DbContext
{
    private const string _fileName = "print-history.wpd";
    private const string _fileKey = "<database-file-key>";

    /// <summary>Designtime constructor.</summary>
    public PrintHistoryContext() { }

    /// <summary>Runtime constructor.</summary>
    public PrintHistoryContext(DbContextOptions<PrintHistoryContext> options) : base(options) { }

    /// <summary>Print batch history.</summary>
    public DbSet<PrintBatch> PrintBatches => Set<PrintBatch>();

    /// <summary>Individual message attempts.</summary>
    public DbSet<PrintBatchLine> PrintBatchLines => Set<PrintBatchLine>();

    /// <inheritdoc />
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The history file from the current or install directory is used only when no provider was
        // configured.
        if (!optionsBuilder.IsConfigured)
        {
            var connectionStringBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = AgentPaths.ResolveDataFile(_fileName),
                Password = _fileKey
            };
            optionsBuilder.UseSqlite(connectionStringBuilder.ToString());
        }
        base.OnConfiguring(optionsBuilder);
    }

    /// <summary>Backfills per-message attempts for data written before the Attempt column existed.</summary>
    public static async Task RepairAsync(DbContext context, CancellationToken cancellationToken = default)
    {
        // Numbers each message's lines in Id order: a line's attempt is the count of lines for the
        // same PrintMessageId whose Id is at or below its own. For example, lines for one message
        // with Ids 4, 9 and 12, all at 0, become 1, 2 and 3. Lines that are already numbered are
        // counted but not changed.
        await context.Database.ExecuteSqlRawAsync(@"UPDATE PrintBatchLines
SET Attempt = (
    SELECT COUNT(*)
    FROM PrintBatchLines earlier
    WHERE earlier.PrintMessageId = PrintBatchLines.PrintMessageId
      AND earlier.Id <= PrintBatchLines.Id)
WHERE Attempt = 0;", cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<PrintBatch>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.HasIndex(e => e.BatchNumber).IsUnique();
            entity.HasIndex(e => e.Status);
            entity.HasIndex(e => e.StartedUtc);
        });

        modelBuilder.Entity<PrintBatchLine>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.HasOne(e => e.Batch)
                  .WithMany(b => b.Lines)
                  .HasForeignKey(e => e.PrintBatchId)
                  .OnDelete(DeleteBehavior.Cascade);
            // Each message may appear once per attempt number, which is why rows left at the
            // default 0 must be backfilled before this index is built.
            entity.HasIndex(e => new { e.PrintMessageId, e.Attempt }).IsUnique();
            entity.HasIndex(e => e.Status);
            entity.HasIndex(e => e.ReferenceNumber);
        });

        base.OnModelCreating(modelBuilder);
    }
}
