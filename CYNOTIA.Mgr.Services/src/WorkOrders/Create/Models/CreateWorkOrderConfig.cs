/*
 * Flags consulted when a work order is created; the first three are bound to camelCase JSON names.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.WorkOrders.Create.Models;

public class CreateWorkOrderConfig
{
    [JsonPropertyName("autoGeneratePickTicketOnCreate")]
    public bool AutoGeneratePickTicketOnCreate { get; init; }

    [JsonPropertyName("autoGenerateProductionRunOnCreate")]
    public bool AutoGenerateProductionRunOnCreate { get; init; }

    [JsonPropertyName("holdPickTicketsOnCreate")]
    public bool HoldPickTicketsOnCreate { get; init; }

    /// <summary>
    /// Marked required, so every object initializer must set it, and it has no explicit JSON name,
    /// unlike the others.
    /// </summary>
    public required bool AutoGenerateLineNumbersOnNull { get; init; }
}
