/*
 * Sequence and optional notes shared by consolidation add or update requests.
 */
namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

public abstract class AddOrUpdateFulfillableConsolidationBase
{
    public int Sequence { get; set; }

    public string? Notes { get; set; }
}
