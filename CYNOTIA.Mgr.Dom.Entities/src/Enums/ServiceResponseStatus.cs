/*
 * Response outcomes; Success is 0, so an unset status reads as Success.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ServiceResponseStatus
{
    Success,
    Warning,
    Error,
    SystemException
}
