/*
 * Names one location by id, name and zone; both strings default to empty.
 */
namespace CYNOTIA.Mgr.Services.InventoryManagement.Models
{
  public class EmptyLocationResponse
  {
    public int LocationId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public string ZoneName { get; set; } = string.Empty;
  }
}
