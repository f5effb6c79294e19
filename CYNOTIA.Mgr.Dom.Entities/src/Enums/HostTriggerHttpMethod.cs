/*
 * HTTP verbs by declaration order: GET 0, POST 1, PUT 2, DELETE 3.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum HostTriggerHttpMethod
{
    GET,
    POST,
    PUT,
    DELETE,
}
