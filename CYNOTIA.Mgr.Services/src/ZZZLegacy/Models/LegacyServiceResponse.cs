/*
 * Holds a legacy service outcome as a status, a message and an optional result object. Success and
 * Error build a response with the matching status and message, and leave Result null.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

/// <summary>The ILegacyServiceResponse the legacy order header service returns.</summary>
[Obsolete]
public class LegacyServiceResponse : ILegacyServiceResponse
{
    public ServiceResponseStatus Status { get; set; }
    public string? Message { get; set; }
    public object? Result { get; set; }

    public static LegacyServiceResponse Success(string message) => new() { Status = ServiceResponseStatus.Success, Message = message };

    public static LegacyServiceResponse Error(string message) => new() { Status = ServiceResponseStatus.Error, Message = message };
}
