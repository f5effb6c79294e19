/*
 * Holds a device's support status and key dates; discontinued date, latest OS and latest release
 * date are nullable and may be unset.
 */
using CYNOTIA.Cmn.DataStructures.AppleDevices.Enums;

namespace CYNOTIA.Cmn.DataStructures.AppleDevices.Models;

public class AppleDeviceSupportEntry
{
	public AppleDeviceSupportStatus SupportStatus { get; set; }
	public DateOnly AnnouncedDate { get; set; }
	public DateOnly ReleaseDate { get; set; }
	public DateOnly? DiscontinuedDate { get; set; }
	public string? LatestOS { get; set; }
	public DateOnly? LatestReleaseDate { get; set; }
}
