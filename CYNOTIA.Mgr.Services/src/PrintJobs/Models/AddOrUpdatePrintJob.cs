/*
 * Input for creating or updating a print job. CreateAsync reads DocumentId but not Id, while
 * UpdateAsync finds the job by Id and ignores DocumentId.
 */
namespace CYNOTIA.Mgr.Services.PrintJobs.Models;

public class AddOrUpdatePrintJob
{
    public Guid Id { get; set; }

    public Guid DocumentId { get; set; }

    public Guid? PrintPurposeId { get; set; }

    public Guid? AssignedPrintStationId { get; set; }

    public Guid? PrintBatchId { get; set; }

    public int? Sequence { get; set; }
}
