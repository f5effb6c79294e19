/*
 * Carries a printer's optional Id, owning agent Id, name, machine name and purpose name, with
 * strings defaulting to empty.
 */
using System;

namespace CYNOTIA.Mgr.Services.Printers.Models;

public class AddOrUpdatePrinter
{
	#nullable disable
	public Guid? Id { get; set; }
	public Guid PrintAgentId { get; set; }
	public string Name { get; set; } = string.Empty;
	public string MachineName { get; set; } = string.Empty;
	public string PrinterPurpose { get; set; } = string.Empty;
	#nullable restore
}
