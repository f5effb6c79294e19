/*
 * Carries the machine ID, machine name, OS and version parts that RegisterAgentAsync checks and
 * copies onto the existing agent found by Id; strings start empty, not null.
 */
namespace CYNOTIA.Mgr.Services.PrintAgents.Models;

public class RegisterAgentModel
{
	#nullable disable
	public RegisterAgentModel()
	{
		MachineId = string.Empty;
		MachineName = string.Empty;
		OperatingSystem = string.Empty;
	}

	public Guid Id { get; set; }
	public string MachineId { get; set; }
	public string MachineName { get; set; }
	public string OperatingSystem { get; set; }
	public int VersionMajor { get; set; }
	public int VersionMinor { get; set; }
	public int VersionPatch { get; set; }
	#nullable restore
}
