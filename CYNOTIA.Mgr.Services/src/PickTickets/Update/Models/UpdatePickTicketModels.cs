using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Services.PickTickets.Create.Models;

namespace CYNOTIA.Mgr.Services.PickTickets.Update.Models;

/// <summary>
/// Written for IPickTicketUpdateService (not shipped): fields shared by both request shapes.
/// </summary>
public abstract class UpdatePickTicketBase
{
    public string? Notes { get; set; }
    public List<string> Tags { get; set; } = [];
    public Guid? PickTicketConsolidationId { get; set; }
    public bool DetachFromConsolidation { get; set; }
}

/// <summary>
/// Processes, facility and lines by identifier. Lines have the create line shape.
/// </summary>
public class UpdatePickTicketWithIds : UpdatePickTicketBase
{
    public Guid? PickingProcessId { get; set; }
    public Guid? AllocationProcessId { get; set; }
    public Guid? FacilityId { get; set; }
    public IReadOnlyList<CreatePickTicketLineWithIds> PickTicketLines { get; set; } = [];
}

/// <summary>
/// Processes, facility and lines by name.
/// </summary>
public class UpdatePickTicketWithNames : UpdatePickTicketBase
{
    public string? PickingProcess { get; set; }
    public string? AllocationProcess { get; set; }
    public string? Facility { get; set; }
    public IReadOnlyList<CreatePickTicketLineWithNames> PickTicketLines { get; set; } = [];
}

/// <summary>
/// Bound from JSON with camelCase names; lines are replaced only when asked.
/// </summary>
public class UpdatePickTicketConfig
{
    [JsonPropertyName("replaceLines")]
    public bool ReplaceLines { get; init; }
}

/// <summary>
/// The order whose values are copied onto the pick ticket.
/// </summary>
public class UpdatePickTicketMetadata
{
    public required Guid PickTicketId { get; set; }
    public required Guid OrderId { get; set; }
}
