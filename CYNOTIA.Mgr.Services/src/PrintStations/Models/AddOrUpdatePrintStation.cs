namespace CYNOTIA.Mgr.Services.PrintStations.Models;

/// <summary>
/// One shape for create and update: create ignores Id. PrinterIds are the printers assigned to the station.
/// </summary>
public class AddOrUpdatePrintStation
{
	public Guid? Id { get; set; }
	public Guid PrintAgentId { get; set; }
	public Guid? FacilityId { get; set; }
	public string Name { get; set; } = string.Empty;
	public List<Guid> PrinterIds { get; set; } = new List<Guid>();
}
