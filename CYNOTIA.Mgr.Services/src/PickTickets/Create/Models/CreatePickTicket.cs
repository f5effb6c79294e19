/*
 * Two request shapes for creating a pick ticket, one pointing at order, facility and processes by
 * Guid and one by order number and names. Both inherit tags and an optional consolidation id from
 * the abstract base, and their lines use the matching line type.
 */
namespace CYNOTIA.Mgr.Services.PickTickets.Create.Models;

public abstract class CreatePickTicketBase
{
	protected CreatePickTicketBase()
	{
		// Tags starts as an empty list, so callers can add to it without a null check.
		Tags = new();
	}

	public List<string> Tags { get; set; }
	public Guid? PickTicketConsolidationId { get; set; }
}

public class CreatePickTicketWithIds : CreatePickTicketBase
{
	public CreatePickTicketWithIds()
	{
		// The constructor sets an empty line list, so a request built without lines still has a
		// non-null collection.
		PickTicketLines = [];
	}

	/// <summary>
	/// Marked required, so an object initializer must set it.
	/// </summary>
	public required Guid OrderId { get; set; }
	public Guid? FacilityId { get; set; }
	public Guid? PickingProcessId { get; set; }
	public Guid? AllocationProcessId { get; set; }
	public Guid? FulfillmentRoutingPlanEntryId { get; set; }
	public IReadOnlyList<CreatePickTicketLineWithIds> PickTicketLines { get; set; }
}

public class CreatePickTicketWithNames : CreatePickTicketBase
{
	public CreatePickTicketWithNames()
	{
		PickTicketLines = [];
	}

	public required string OrderNumber { get; set; }
	public string? PickingProcessName { get; set; }
	public string? AllocationProcessName { get; set; }
	public string? FacilityName { get; set; }
	public IReadOnlyList<CreatePickTicketLineWithNames> PickTicketLines { get; set; }
}
