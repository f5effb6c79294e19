/*
 * A minimal location id and name pair; the name starts empty.
 */
namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class ReplenPickLocation
{
	public int Id { get; set; }

	public string Name { get; set; } = string.Empty;
}
