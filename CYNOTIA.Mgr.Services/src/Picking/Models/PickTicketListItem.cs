/*
 * One row in a pick ticket listing, with nullable ticket, order, batch and process ids, so a row
 * can leave unused ones empty. Counts of tickets and lines, a total quantity and the list of
 * ticket numbers summarize what the row covers. All strings and the number list start empty on
 * construction.
 */
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickTicketListItem
{
    public PickTicketListItem()
    {
        PickTicketNumber = string.Empty;
        OrderNumber = string.Empty;
        BatchName = string.Empty;
        PickingProcess = string.Empty;
        CartType = string.Empty;
        CreatedDateTimeString = string.Empty;
        PickTicketNumbers = [];
    }

    public int Id { get; set; }
    public Guid? PickTicketId { get; set; }
    public Guid? FacilityId { get; set; }
    public string PickTicketNumber { get; set; }
    public Guid? OrderId { get; set; }
    public string OrderNumber { get; set; }
    public int PickTicketCount { get; set; }
    public Guid? BatchId { get; set; }
    public string BatchName { get; set; }
    public int LineCount { get; set; }
    public int Quantity { get; set; }
    public Guid? PickingProcessId { get; set; }
    public string PickingProcess { get; set; }
    public int PickMethod { get; set; }
    public string CartType { get; set; }
    /// <summary>
    /// The creation time is held as a preformatted string, not as a date value.
    /// </summary>
    public string CreatedDateTimeString { get; set; }
    public int Sequence { get; set; }
    public PickTicketSourceType? SourceType { get; set; }
    public IReadOnlyList<string> PickTicketNumbers { get; set; }
}
