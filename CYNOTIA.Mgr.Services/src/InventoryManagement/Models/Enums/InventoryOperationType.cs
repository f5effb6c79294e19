/*
 * Lists inventory operation kinds with explicit numeric values. JsonStringEnumConverter writes
 * them to JSON as their names, and Unknown is 0, the enum's default value.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models.Enums;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum InventoryOperationType
{
    Unknown = 0,
    Pull = 1,
    Put = 2,
    Move = 3,
    BulkMove = 4
}
