using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

/// <summary>
/// Logical automation device on a facility's PASS partition. Identified by
/// <see cref="Id"/>; the device's calling OwnerId is
/// <c>psy-ad-{Id:N}</c> (uuid without dashes). Device code uses
/// this prefix to distinguish automation endpoints from user endpoints whose
/// OwnerId is a workstation name like <c>devPC1</c>.
///
/// Each concrete subtype (<see cref="SortationDevice"/>,
/// <see cref="ScaleDevice"/>, <see cref="ConveyorDevice"/>) carries the
/// per-variety config and work-message payloads.
///
/// Hardware egress (how a work message is physically dispatched to the
/// device) is intentionally NOT modeled here. Per companion-host convergence,
/// PASS will act as a downstream Flow service speaking its native transport;
/// the Flow side will own commission-time configuration of TCP / OPC / MQTT /
/// webhook / serial egress. See <c>server/Plans/host-convergence.md</c>.
/// <seealso cref="SortationDevice"/>
/// </summary>
public abstract class AutomationDevice : KeyedBaseEntity
{
    /// <summary>
    /// Only Name has a default; the status starts at the first enum value, Offline.
    /// </summary>
    public AutomationDevice() : base()
    {
        this.Name = string.Empty;
    }

    // Behavioral discriminator; the subtype metadata is in EF.
    public AutomationDeviceType Type { get; set; }

    public AutomationDeviceStatus Status { get; set; }
    public string Name { get; set; }

    /// <summary>Original Flow automation device hardware id, populated by
    /// AutomationDevicesSyncJob during the Flow → PASS transition period.
    /// Null for PASS-native devices created via WMS API.</summary>
    public string HardwareId { get; set; }

    // Universal hardware metadata fields
    public string IpAddress { get; set; }
    public string Manufacturer { get; set; }
    public string Model { get; set; }
    public string SerialNumber { get; set; }
    public string FirmwareVersion { get; set; }
    /// <summary>
    /// A long is used here so that long uptimes do not overflow.
    /// </summary>
    public long CurrentUptimeSeconds { get; set; }
    public DateTime? StartedDateTime { get; set; }
    public DateTime? LastSeenDateTime { get; set; }
    public DateTime? CommissionedDateTime { get; set; }

    /// <summary>Facility this device is scoped to. Falls back to the Division
    /// Facility for legacy/un-assigned devices.</summary>
    public Guid? FacilityId { get; set; }
    public Facility Facility { get; set; }
}
