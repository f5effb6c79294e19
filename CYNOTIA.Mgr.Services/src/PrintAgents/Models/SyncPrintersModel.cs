/*
 * Lists the printer names an agent reports; SyncPrintersAsync treats an empty set as the agent
 * having no printers.
 */
namespace CYNOTIA.Mgr.Services.PrintAgents.Models;

public class SyncPrintersModel
{
	#nullable disable
	public SyncPrintersModel()
	{
		PrinterNames = new HashSet<string>();
	}

	public Guid Id { get; set; }
	public ISet<string> PrinterNames { get; set; }
	#nullable restore
}
