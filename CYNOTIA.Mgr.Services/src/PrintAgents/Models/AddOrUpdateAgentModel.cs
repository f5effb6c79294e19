/*
 * Holds a print agent's Id, name, machine details and a version split into three integers; the
 * constructor sets every string property to empty so a new instance carries no nulls.
 */
namespace CYNOTIA.Mgr.Services.PrintAgents.Models;

public class AddOrUpdateAgentModel
{
	#nullable disable
	public AddOrUpdateAgentModel()
	{
		Name = string.Empty;
		MachineId = string.Empty;
		MachineName = string.Empty;
		OperatingSystem = string.Empty;
	}

	public Guid Id { get; set; }
	public string Name { get; set; }
	public string MachineId { get; set; }
	public string MachineName { get; set; }
	public string OperatingSystem { get; set; }
	public int VersionMajor { get; set; }
	public int VersionMinor { get; set; }
	public int VersionPatch { get; set; }
	#nullable restore
}
