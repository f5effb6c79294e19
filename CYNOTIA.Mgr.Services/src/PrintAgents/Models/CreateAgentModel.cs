/*
 * Carries the name for a new print agent, starting as empty.
 */
namespace CYNOTIA.Mgr.Services.PrintAgents.Models;

public class CreateAgentModel
{
	#nullable disable
	public CreateAgentModel()
	{
		Name = string.Empty;
	}

	public string Name { get; set; }
	#nullable restore
}
