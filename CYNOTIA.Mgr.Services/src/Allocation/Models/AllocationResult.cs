/*
 * Holds integer tallies from one allocation run, keeping successful and unknown home and inventory
 * allocations apart and counting splits, deallocations and releases.
 */
namespace CYNOTIA.Mgr.Services.Allocation.Models;

public class AllocationResult
{
	public int PassthroughAllocationCount { get; set; }

	public int SuccessfulHomeAllocationCount { get; set; }

	public int UnknownHomeAllocationCount { get; set; }

	public int SuccessfulInventoryAllocationCount { get; set; }
	public int UnknownInventoryAllocationCount { get; set; }
	public int SplitLineCount { get; set; }
	public int DeallocationCount { get; set; }
	public int ReleasedPickTicketCount { get; set; }
}
