/*
 * A request model with four optional print settings, each null when unset.
 */
namespace CYNOTIA.Mgr.Services.Documents.Models;

public class AddPrintRequest
{
    public Guid? PrintPurposeId { get; set; }
    public Guid? AssignedPrintStationId { get; set; }
    public Guid? PrintBatchId { get; set; }
    public int? Sequence { get; set; }
}
