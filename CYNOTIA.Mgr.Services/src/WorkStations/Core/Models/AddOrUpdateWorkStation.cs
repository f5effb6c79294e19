/*
 * Holds the caller-supplied fields for creating or changing a work station; Name starts empty
 * rather than null.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.WorkStations.Core.Models;

public class AddOrUpdateWorkStation
{
  public string Name { get; set; } = string.Empty;
  public string? Description { get; set; }
  public WorkStationType Type { get; set; }
  public bool IsActive { get; set; }
  public Guid? FacilityId { get; set; }
}
