/*
 * Wraps one location name, which the constructor sets to empty so it is non-null until assigned.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class GetReplenInventory
{
	public GetReplenInventory()
	{
		LocationName = string.Empty;
	}
	
    public string LocationName { get; set; }
}
