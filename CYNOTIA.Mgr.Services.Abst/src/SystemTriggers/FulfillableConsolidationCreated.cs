/*
 * Payload for the FulfillableConsolidationCreated host trigger, tying a pick ticket consolidation
 * to its order by both id and number.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers;

[HostTriggerPayload(HostTriggerType.FulfillableConsolidationCreated)]
public class FulfillableConsolidationCreated
{
    public Guid PickTicketConsolidationId { get; set; }

    public string PickTicketConsolidationNumber { get; set; } = string.Empty;

    public Guid OrderId { get; set; }

    public string OrderNumber { get; set; } = string.Empty;

    /// <summary>
    /// Written to JSON as the enum member's name rather than its integer value.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public OrderType OrderType { get; set; }
}
