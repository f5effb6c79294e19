/*
 * Scan-assignment outcomes, serialized to JSON as member names, not numbers.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Picking.Enums;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ScanAssignOutcome
{
    Assigned,
    Ambiguous,
    Failed
}
