namespace CYNOTIA.Mgr.Services.Amr.Models;

/// <summary>
/// The robot fields a caller sets when registering an AMR; the runtime fields of GetAmr (uptime,
/// last seen, current task) are reported by the robot, not set here.
/// </summary>
public class AddOrUpdateAmr
{
    public AddOrUpdateAmr()
    {
        Name = string.Empty;
    }

    public int? Id { get; set; }
    public string Name { get; set; }
    public string? HardwareId { get; set; }
    public string? IpAddress { get; set; }
    public string? Manufacturer { get; set; }
    public string? Model { get; set; }
    public string? SerialNumber { get; set; }
    public string? FirmwareVersion { get; set; }
    public DateTime? CommissionedDateTime { get; set; }
    public Guid? FacilityId { get; set; }
}
