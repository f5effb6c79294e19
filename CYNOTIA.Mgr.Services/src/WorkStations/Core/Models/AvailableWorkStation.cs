/*
 * Slim work station view: id, non-null name and optional description.
 */
namespace CYNOTIA.Mgr.Services.WorkStations.Core.Models;

public class AvailableWorkStation
{
  public Guid Id { get; set; }
  public string Name { get; set; } = string.Empty;
  public string? Description { get; set; }
}
