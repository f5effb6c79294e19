/*
 * Read model for an AMR's identity, network, hardware and timing details. Only Name and
 * CurrentUptimeSeconds are non-nullable, and Name starts empty.
 */
namespace CYNOTIA.Mgr.Services.Amr.Models;

public class GetAmr
{
    public GetAmr()
    {
        Name = string.Empty;
    }

    public string Name { get; set; }
    public string? HardwareId { get; set; }
    public string? IpAddress { get; set; }
    public string? Manufacturer { get; set; }
    public string? Model { get; set; }
    public string? SerialNumber { get; set; }
    public string? FirmwareVersion { get; set; }
    public long CurrentUptimeSeconds { get; set; }
    /// <summary>
    /// These timestamps are nullable, so an unknown date stays null instead of becoming
    /// DateTime.MinValue.
    /// </summary>
    public DateTime? StartedDateTime { get; set; }
    public DateTime? LastSeenDateTime { get; set; }
    public DateTime? CommissionedDateTime { get; set; }
    public int? CurrentTaskId { get; set; }
}
