using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Picking.Enums;

/// <summary>Why a scan did not produce an assignment.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ScanAssignFailureReason
{
    NotFound,
    WrongPickMethod,
    NoAccess,
    OnHold,
    NotAllocated,
    NotAvailable
}
