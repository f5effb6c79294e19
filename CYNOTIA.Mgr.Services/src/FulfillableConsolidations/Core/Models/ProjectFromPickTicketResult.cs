/*
 * Mutable result holding a skip flag, counts of added and updated lines, a fulfillment-created
 * flag and an optional consolidation id.
 */
namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

public class ProjectFromPickTicketResult
{
    public bool Skipped { get; set; }
    public int LinesAdded { get; set; }
    public int LinesUpdated { get; set; }
    public bool FulfillmentCreated { get; set; }
    public Guid? ConsolidationId { get; set; }
}
