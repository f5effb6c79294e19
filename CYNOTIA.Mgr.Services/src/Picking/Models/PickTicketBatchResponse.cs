/*
 * Batch view holding cart details, an optional grid size and the pick tickets in the batch;
 * strings and the ticket sequence start empty, so a new instance has no null members.
 */
namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickTicketBatchResponse
{
    public PickTicketBatchResponse()
    {
        BatchNumber = string.Empty;
        CartType = string.Empty;
        CartLabel = string.Empty;
        PickTickets = [];
    }

    public Guid? Id { get; set; }
    public string BatchNumber { get; set; }
    public int PickMethod { get; set; }
    public int Sequence { get; set; }
    public string CartType { get; set; }
    public int? CartId { get; set; }
    public string CartLabel { get; set; }
    public int? Rows { get; set; }
    public int? Cols { get; set; }
    public IEnumerable<PickTicketResponse> PickTickets { get; set; }
}
