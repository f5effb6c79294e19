using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.OrderProcesses.Models;

/// <summary>
/// Id is read by UpdateAsync only. Type picks the kind of process on create (a fulfillable process
/// also needs a packing process) and can't change on update.
/// </summary>
public class AddOrUpdateOrderProcess
{
    public AddOrUpdateOrderProcess()
    {
        Name = string.Empty;
    }

    public Guid? Id { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public OrderProcessType Type { get; set; }
    public AllocationTriggers AllocationTriggers { get; set; }
    public string? BgColor { get; set; }
    public string? FgColor { get; set; }
    public Guid PickingProcessId { get; set; }
    public Guid? AllocationProcessId { get; set; }
    public Guid? RoutingProcessId { get; set; }
    public Guid? PackingProcessId { get; set; }
}
