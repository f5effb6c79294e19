/*
 * Display row that can stand for a batch or a single pick ticket, since both ids are nullable;
 * names and date fields are strings set to empty on construction, so times arrive preformatted.
 */
using CYNOTIA.Mgr.Services.Picking.Enums;

namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickTicketOrBatchDisplayInfo
{
    public PickTicketOrBatchDisplayInfo()
    {
        BatchName = string.Empty;
        PickTicketNumber = string.Empty;
        CartName = string.Empty;
        LastWorkedDateTime = string.Empty;
        CreatedDateTimeString = string.Empty;
    }

    public int RowId { get; set; }
    public Guid? BatchId { get; set; }
    public Guid? PickTicketId { get; set; }
    public Guid? FacilityId { get; set; }
    public string BatchName { get; set; }
    public string PickTicketNumber { get; set; }
    public int PickMethod { get; set; }
    public int Sequence { get; set; }
    public string CartName { get; set; }
    public string LastWorkedDateTime { get; set; }
    public string CreatedDateTimeString { get; set; }
    /// <summary>
    /// SourceType is nullable here, unlike the non-nullable SourceType on PickTicketResponse.
    /// </summary>
    public PickTicketSourceType? SourceType { get; set; }
}
