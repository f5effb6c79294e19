/*
 * As a struct it is copied by value, and a default instance leaves LocationName null because
 * nothing initializes it.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public struct GetPutawayTasks
{
	public int UserId { get; set; }

	public string LocationName { get; set; }
}
