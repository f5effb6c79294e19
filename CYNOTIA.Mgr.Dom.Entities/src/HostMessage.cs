/*
 * One host message: its trigger type, status, HTTP method, data format, message text, order
 * number, store, queue name, target URL and creation time.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Deprecated in favor of system trigger rewrite. Will be removed in the future.")]
public class HostMessage : LegacyEntity
{
    public HostTriggerType MessageType { get; set; }
    public HostMessageStatus Status { get; set; }
    public HostTriggerHttpMethod HttpMethod { get; set; }
    public HostTriggerDataFormat DataFormat { get; set; }
    public string? Message { get; set; }
    public string? MessageTypeDescription { get; set; }
    public string? OrderNumber { get; set; }

    public string? eCommerceStore { get; set; }
    public string Queue { get; set; }
    public string? URL { get; set; }
    /// <summary>
    /// This is non-nullable, so an unset value is DateTime.MinValue rather than null.
    /// </summary>
    public DateTime CreateDateTime { get; set; }
}
