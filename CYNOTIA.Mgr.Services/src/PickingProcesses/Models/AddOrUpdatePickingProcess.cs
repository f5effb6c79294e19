using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.PickingProcesses.Models;

/// <summary>
/// Id is read by UpdateAsync only. CartIds are linked on create only; UpdateAsync leaves the links
/// as they are.
/// </summary>
public class AddOrUpdatePickingProcess
{
    public AddOrUpdatePickingProcess()
    {
        Name = string.Empty;
    }

    public Guid? Id { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public PickMethod PickMethod { get; set; }
    public string? BgColor { get; set; }
    public string? FgColor { get; set; }
    public List<int>? CartIds { get; set; }
}
