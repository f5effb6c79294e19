/*
 * Carries one item's available quantity at one location, plus its sequence, creation time and
 * pick-last values.
 */
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Allocation.Models;

public class AvailableInventory
{
	public int ItemMasterId { get; set; }
	public int LocationId { get; set; }
	public required Location Location { get; set; }
	public int Quantity { get; set; }
	public int AllocationSequence { get; set; }
	public DateTime CreateDateTime { get; set; }

	public bool PickLast { get; set; }
}
