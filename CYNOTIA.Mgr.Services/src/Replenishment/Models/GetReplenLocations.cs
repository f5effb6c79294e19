/*
 * A value-type request carrying only a user id, which defaults to 0.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public struct GetReplenLocations
{
	public int UserId { get; set; }
}
