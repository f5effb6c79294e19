/*
 * Line entries for the two create shapes, where the Ids form uses ids and the Names form uses a
 * line number and names.
 */
using CYNOTIA.Mgr.Services.PickTickets.Core.Models;

namespace CYNOTIA.Mgr.Services.PickTickets.Create.Models;

public class CreatePickTicketLineWithIds : AddOrUpdatePickTicketLineBase
{
	public Guid LineId { get; set; }
	public int? DeviceId { get; set; }
	public int? PickLocationId { get; set; }
}

public class CreatePickTicketLineWithNames : AddOrUpdatePickTicketLineBase
{
	public int LineNumber { get; set; }
	public string? Device { get; set; }
	public string? PickLocation { get; set; }
}
