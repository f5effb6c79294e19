/*
 * Patch input for a print job. PrintJobUpdateService passes it along with the set of provided
 * field names.
 */
namespace CYNOTIA.Mgr.Services.PrintJobs.Models;

public class PatchPrintJob
{
    public Guid? PrintPurposeId { get; set; }

    public Guid? AssignedPrintStationId { get; set; }

    public Guid? PrintBatchId { get; set; }

    public int? Sequence { get; set; }
}
