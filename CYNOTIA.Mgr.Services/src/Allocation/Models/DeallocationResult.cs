/*
 * Holds the counts of deallocations, duplicate lines and held pick tickets.
 */
namespace CYNOTIA.Mgr.Services.Allocation.Models;

public class DeallocationResult
{
	public int DeallocationCount { get; set; }
	public int DuplicateLineCount { get; set; }
	public int HeldPickTicketCount { get; set; }
}
