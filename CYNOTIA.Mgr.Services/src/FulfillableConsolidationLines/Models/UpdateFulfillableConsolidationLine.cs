/*
 * Input for an update: target line, new quantity, optional device.
 */
namespace CYNOTIA.Mgr.Services.FulfillableConsolidationLines.Models;

public class UpdateFulfillableConsolidationLine
{
    public Guid Id { get; set; }
    public int Quantity { get; set; }
    public int? DeviceId { get; set; }
}
