namespace CYNOTIA.Mgr.Services.PickTicketBatches.Create.Models;

/// <summary>
/// Written for IPickTicketBatchCreateService (not shipped): fields shared by both request shapes.
/// A blank name is given the next batch number ("Batch-{number}").
/// </summary>
public abstract class CreatePickTicketBatchBase
{
    public string? Name { get; set; }
    public int Sequence { get; set; }
    public string? Notes { get; set; }
}

public class CreatePickTicketBatchWithIds : CreatePickTicketBatchBase
{
    public List<Guid> PickTicketIds { get; set; } = [];
    public int? DeviceId { get; set; }
}

public class CreatePickTicketBatchWithNames : CreatePickTicketBatchBase
{
    public List<string> PickTicketNumbers { get; set; } = [];
    public string? Device { get; set; }
}
