/*
 * One pick ticket with its cart compartment placement, barcode, notes and lines, in the form
 * nested inside a batch response. The constructor empties most strings and the line sequence, but
 * CreatedDateTimeString is left unset and starts null.
 */
using CYNOTIA.Mgr.Services.Picking.Enums;

namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickTicketResponse
{
    public PickTicketResponse()
    {
        PickTicketNumber = string.Empty;
        CartType = string.Empty;
        CompartmentName = string.Empty;
        Barcode = string.Empty;
        Notes = string.Empty;
        Lines = [];
    }

    public Guid Id { get; set; }
    public Guid? FacilityId { get; set; }
    public Guid? BatchId { get; set; }
    public string PickTicketNumber { get; set; }
    public int PickMethod { get; set; }
    public int Sequence { get; set; }
    public string CartType { get; set; }
    public int? CompartmentId { get; set; }
    public string CompartmentName { get; set; }
    public string CreatedDateTimeString { get; set; }
    /// <summary>
    /// RowIdx and ColIdx are nullable, so a ticket may carry no grid position.
    /// </summary>
    public int? RowIdx { get; set; }
    public int? ColIdx { get; set; }
    public string Barcode { get; set; }
    public string Notes { get; set; }
    public PickTicketSourceType SourceType { get; set; }
    public IEnumerable<PickTicketLineResponse> Lines { get; set; }
}
