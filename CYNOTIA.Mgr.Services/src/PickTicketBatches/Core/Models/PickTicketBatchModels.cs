namespace CYNOTIA.Mgr.Services.PickTicketBatches.Core.Models;

/// <summary>
/// Written for IPickTicketBatchService (not shipped): the editable fields of a batch. Sequence
/// and Notes are always written.
/// </summary>
public class UpdatePickTicketBatch
{
    public required Guid Id { get; set; }
    public required string Name { get; set; }
    public int Sequence { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// A compartment of a cart type used in an open batch that no ticket of the batch occupies.
/// </summary>
public record OpenPickTicketBatchCompartment
{
    public int Id { get; init; }
    public string CompartmentName { get; init; } = string.Empty;
    public int RowIdx { get; init; }
    public int ColIdx { get; init; }
    public int Sequence { get; init; }
    public int CartTypeId { get; init; }
    public string? CartTypeName { get; init; }
    public Guid BatchId { get; init; }
    public string? BatchName { get; init; }
}
