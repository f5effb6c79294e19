/*
 * Tracks one document sent to print. Each job must reference a Document. Its batch, printer
 * purpose and assigned print station are optional, and they match the PrintJobs,
 * AssociatedPrintJobs and AssignedPrintJobs lists on those types. Status, attempt time, printed
 * time and ErrorMessage record progress.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PrintJob : UniqueKeyedBaseEntity
{
    public PrintJob()
    {
        Document = null!;
    }

    public PrintJobStatus Status { get; set; }
    public DateTime? LastPrintAttemptUtc { get; set; }
    public DateTime? PrintedUtc { get; set; }
    public int? Sequence { get; set; }
    public string? ErrorMessage { get; set; }

    public Guid? PrintBatchId { get; set; }
    public PrintJobBatch? PrintBatch { get; set; }
    
    public Guid? PrintPurposeId { get; set; }
    public PrinterPurpose? PrintPurpose { get; set; }

    public Guid? AssignedPrintStationId { get; set; }
    public PrintStationNew? AssignedPrintStation { get; set; }

    public Guid DocumentId { get; set; }
    public Document Document { get; set; }
}
