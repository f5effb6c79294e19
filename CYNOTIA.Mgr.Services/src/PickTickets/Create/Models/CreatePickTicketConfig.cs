/*
 * Creation options read from JSON under the attribute names; a missing property keeps its default,
 * which is off for hold and on for both inherit flags.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.PickTickets.Create.Models;

public class CreatePickTicketConfig
{
	[JsonPropertyName("onHold")]
	public bool OnHold { get; init; } = false;

	[JsonPropertyName("inheritPickingProcessFromParentOrderProcess")]
	public bool InheritPickingProcessFromParentOrderProcess { get; init; } = true;

	[JsonPropertyName("inheritAllocationProcessFromParentOrderProcess")]
	public bool InheritAllocationProcessFromParentOrderProcess { get; init; } = true;
}
