/*
 * Caps print job error messages at 300 characters and ties each print job to the document it
 * prints.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PrintJobConfiguration : IEntityTypeConfiguration<PrintJob>
{
    public void Configure(EntityTypeBuilder<PrintJob> builder)
    {
        builder.Property(x => x.ErrorMessage).HasMaxLength(300);

        // Restrict blocks deleting a document that still has print jobs.
        builder.HasOne(x => x.Document)
            .WithMany(d => d.PrintJobs)
            .HasForeignKey(x => x.DocumentId)
            .OnDelete(DeleteBehavior.Restrict);

        // The non-clustered index on DocumentId speeds finding all the jobs for one document.
        builder.HasIndex(x => x.DocumentId).IsClustered(false);
    }
}
