namespace CYNOTIA.Mgr.Services.PrintStations.Models;

/// <summary>
/// One row of a print agent's station list.
/// </summary>
public class PrintStationGridItem
{
	public Guid Id { get; set; }
	public string Name { get; set; } = string.Empty;
	public int JobsPrinted { get; set; }
	public Guid? FacilityId { get; set; }
	public List<string> PrinterNames { get; set; } = new List<string>();
}
