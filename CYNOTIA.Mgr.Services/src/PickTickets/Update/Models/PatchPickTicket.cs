namespace CYNOTIA.Mgr.Services.PickTickets.Update.Models;

/// <summary>
/// Written for IPickTicketUpdateService (not shipped). A property counts only if its name is in
/// providedFields; tags go to the tag service.
/// </summary>
public class PatchPickTicket
{
    public int Sequence { get; set; }
    public string? Notes { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }
    public List<string>? Tags { get; set; }
}
