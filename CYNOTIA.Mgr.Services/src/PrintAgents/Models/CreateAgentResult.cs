/*
 * Returns a created agent's Id and name, both required when built.
 */
namespace CYNOTIA.Mgr.Services.PrintAgents.Models;

public class CreateAgentResult
{
	#nullable disable
	public required Guid Id { get; set; }
	public required string Name { get; set; }
	#nullable restore
}
