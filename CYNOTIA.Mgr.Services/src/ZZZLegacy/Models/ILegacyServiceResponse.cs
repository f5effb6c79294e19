/*
 * Obsolete response shape carrying a status, an optional message and an untyped nullable result.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public interface ILegacyServiceResponse
{
    ServiceResponseStatus Status {get; set;}
    string? Message {get; set;}
    object? Result {get; set;}
}
