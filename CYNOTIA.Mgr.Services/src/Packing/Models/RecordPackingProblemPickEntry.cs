/*
 * One problem pick within a batch, comparing expected quantity with the recorded quantity.
 */
namespace CYNOTIA.Mgr.Services.Packing.Models;

public class RecordPackingProblemPickEntry()
{
    public Guid EntryId { get; set; }

    public Guid ConsolidationLineId { get; set; }

    public int ExpectedQuantity { get; set; }

    public int Quantity { get; set; }
}
