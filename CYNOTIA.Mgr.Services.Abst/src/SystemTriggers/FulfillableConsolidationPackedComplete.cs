/*
 * Payload for the FulfillableConsolidationPackedComplete trigger. Its fields match
 * FulfillableConsolidationCreated, so both events carry the same consolidation and order identity.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers
{
    [HostTriggerPayload(HostTriggerType.FulfillableConsolidationPackedComplete)]
    public class FulfillableConsolidationPackedComplete
    {
        public Guid PickTicketConsolidationId { get; set; }

        public string PickTicketConsolidationNumber { get; set; } = string.Empty;

        public Guid OrderId { get; set; }

        public string OrderNumber { get; set; } = string.Empty;

        /// <summary>
        /// JsonStringEnumConverter writes OrderType as its member name, so renaming a member
        /// changes the JSON that receivers see.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OrderType OrderType { get; set; }
    }
}
