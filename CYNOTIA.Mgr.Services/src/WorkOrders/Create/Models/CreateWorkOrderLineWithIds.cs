/*
 * A create-request line that identifies its item by numeric id and carries a kind, description and
 * optional amount; Description and Currency start as null.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.WorkOrders.Core.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Create.Models;

public class CreateWorkOrderLineWithIds : AddOrUpdateWorkOrderLineBase
{
    public OrderLineKind Kind { get; set; }
    public int ItemId { get; set; }
    public string Description { get; set; }
    public decimal? Amount { get; set; }
    public string Currency { get; set; }
}
